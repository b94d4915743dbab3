/*
 * Reads the device badge count and sends a push registration code.
 */
namespace DataController
{
	public interface INotification
	{
		// 端末に記録されているバッジの数
		int BadgeCount();

		// プッシュ通知用regcodeを送信
		System.Collections.IEnumerator Send(string regcode, string os);
	}
}
