/*
 * Read-only team summary: name, start and end dates, PrefCode, counts, bonus, average, point.
 */
namespace DataController
{
	public interface ISummer2017Team
	{
		string Name();
		string StartDate();
		string EndDate();
		string PrefCode();
		int UserCount();
		string Bonus();
		int TotalCount();
		int Avg();
		float Point();
	}
}
