/*
 * Fetches news through two enumerator calls and lists articles through News.
 */
namespace DataController
{
	using System.Collections.Generic;
	public interface INews
	{
		// お知らせを取得
		System.Collections.IEnumerator GetNews(bool all);
		System.Collections.IEnumerator GetUserNews();
		// お知らせ一覧
		IList<INewsArticle> News();
	}
}
