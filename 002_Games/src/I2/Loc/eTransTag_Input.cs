/*
 * Input kinds for translation tags, with Any as the default zero value.
 */
namespace I2.Loc
{
	public enum eTransTag_Input
	{
		Any,
		PC,
		Touch,
		VR,
		XBox,
		PS4,
		Controller,
	}
}
