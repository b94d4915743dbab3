/*
 * Notification permission as an int, with enumerator calls to enable or disable it.
 */
namespace DataController
{
	public interface ISetting
	{
		// 通知許可
		int IsNotice();
		// 通知許可を有効に設定
		System.Collections.IEnumerator SetNotice();
		// 通知許可を無効に設定
		System.Collections.IEnumerator DeleteNotice();
	}
}
