namespace DataController
{
	// お知らせ記事
	public interface INewsArticle
	{
		// 件名
		string Title();
		// 日付
		string DisplayDate();
		// 本文
		string Body();
		// 外部URL
		string URL();
		// 新着フラグ
		bool IsNew();
		// 画像URL
		string ImageURL();
	}
}
