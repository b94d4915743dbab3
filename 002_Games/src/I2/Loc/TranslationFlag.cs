namespace I2.Loc
{
	using System;

	/// <summary>
	/// Flags used to indicate that a term was translated by the Auto-Translation system or translated by a human
	/// </summary>
	public enum TranslationFlag : byte
	{
		/// <summary> Translation is not from the Auto-Translation system </summary>
		AutoTranslated_Normal	= 1,
		/// <summary> Translation was auto translated only after the user clicked on the Translate Button </summary>
		AutoTranslated_Touch 	= 2,
		/// <summary> Translation is from Auto-Translation </summary>
		AutoTranslated_All		= 255,
	}
}
