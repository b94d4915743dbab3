/*
 * Thirteen places from Kingdom to Robot, valued 0 to 12 in order.
 */
namespace Monster.Utils
{
	public enum Place
	{
		Kingdom,
		Volcano,
		Woods,
		Waterfall,
		Boss,
		Winter,
		Autumn,
		Spring,
		Summer,
		Castle,
        Institute,
        Airport,
		Robot
	}
}
