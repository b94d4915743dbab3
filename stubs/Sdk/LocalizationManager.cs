// Stand-in for I2 Localization's LocalizationManager (I2.Loc): no translation table is loaded, so each term translates to itself; CurrentLanguage is kept in memory.
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public static string CurrentLanguage { get; set; } = "English";

		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthAt = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			return Term;
		}
	}
}
