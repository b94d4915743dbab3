/*
 * One team member row: name, count, and whether it is the caller's own.
 */
namespace DataController
{
	public interface ISummer2017Users
	{
		string Name();
		int Count();
		bool IsMyself();
	}
}
