/*
 * Thirteen stage kinds: easy to veryhard, dungeon, test, tutorial, three challenges, three
 * monthlies.
 */
namespace DataController
{
	public enum Stage
	{
		easy,
		normal,
		hard,
		veryhard,
		dungeon,
		test,
		tutorial,
		challengex,
		challengey,
		challengez,
		monthly1,
		monthly2,
		monthly3
	}
}
