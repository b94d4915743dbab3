namespace I2.Loc
{
	/// <summary>
	/// Translation batch query container.
	/// </summary>
	public struct TranslationQuery
	{
		/// <summary> Text to be translated </summary>
		public string  Text ;
		/// <summary> The code for the language Text is in (can be null if using LocalizationManager.DontTranslateCode </summary>
		public string  LanguageCode ;
		/// <summary> A list of the languages to translate the text to, using the 2 letter language codes </summary>
		public string[]  TargetLanguagesCode ;
		/// <summary> A list of the language translated results. </summary>
		public string[]  Results;
	}
}
