/*
 * Bit flags at 1, 2 and 4, so values can be combined.
 */
namespace I2.Loc
{
	public enum eLanguageDataFlags
	{
		DISABLED	= 0x01,
		KEEP_LOADED	= 0x02,
		NOT_LOADED	= 0x04,
	}
}
