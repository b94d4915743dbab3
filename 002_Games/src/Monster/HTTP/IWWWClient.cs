/*
 * Collects form fields and done, sprite and error handlers; Request takes an optional data string
 * defaulting to null.
 */
namespace Monster.HTTP
{
	public interface IWWWClient
	{
		void Request(string byteData = null);
		void AddData(string fieldName, string value);
		void AddOnDoneEvent(FinishedDelegate finishedDelegate);
		void AddOnDoneSpriteEvent(FinishedSpriteDelegate finishedDelegate);
		void AddOnErrorEvent(FailedDelegate failedDelegate);
	}
}
