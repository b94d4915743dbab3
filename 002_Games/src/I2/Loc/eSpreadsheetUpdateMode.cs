namespace I2.Loc
{
	/// <summary>
	/// Defines the behaviours of when syncing new translations with the current translations, if key is already existing.
	/// </summary>
	public enum eSpreadsheetUpdateMode
	{
		/// <summary> If a key is being synced, and the key is already existing in the language source, 
		/// the existing key will be removed and then the key will be added from the sync data, thus replacing all the existing key</summary>
		None,		

		/// <summary> Current behaviour </summary>
		Replace,

		/// <summary> If a key is being synced, and the key is already existing in the language source,
		/// the translation for the key will be replaced, but none of current properties of the key will change</summary>
		Merge,

		/// <summary> If a key is being synced, and the key is already existing in the language source,
		/// the translation for the key will only be replaced if the current key is empty (ie has no translation)</summary>
		AddNewTerms,
	}
}
