/*
 * Release notice entry holding an image URL and a Body string.
 */
namespace DataController
{
	public interface IRelease
	{
		// 画像のURL（final）
		string ImageUrl();

		// リリース情報のタイトル
		string Body();
	}
}
