/*
 * Eleven scene identifiers, PreStart first at 0 and Debug last at 10.
 */
namespace Monster.Utils
{
	public enum Scene
	{
		PreStart,
		Start,
		UserSelect,
		WorldMap,
		Map,
		MonsterCollection,
		Lobby,
		Game,
		NewUser,
        Lab,
        Debug
	}
}
