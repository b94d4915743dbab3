/*
 * Eight medal kinds: five colours followed by Bronze, Silver and Gold.
 */
namespace DataController
{
	public enum MedalType
	{
		Yellow,
		Green,
		Blue,
		Red,
		Purple,
		Bronze,
		Silver,
		Gold
	}
}
