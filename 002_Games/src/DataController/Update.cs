/*
 * Three-step update level, valued No 0, Should 1, Must 2.
 */
namespace DataController
{
	public enum Update
	{
		No,
		Should,
		Must
	}
}
