/*
 * Static helpers for checking user input and formatting values: date ranges, blank strings, a
 * loose email shape, a per-locale username blacklist and a byte-width count. The blacklist check
 * takes each locale key in the JSON node, skips a locale whose script does not appear in the name,
 * and then tests each listed word. English words become hex escape patterns through ToHex and are
 * matched as regexes, while other locales use plain substring checks.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

public sealed class Validation
{
    /// <summary>
    ///     Checks if the date is valid.
    /// </summary>
    public static bool IsDate(int iYear, int iMonth, int iDay)
    {
        // Years 1 to 9999 and months 1 to 12 come from DateTime's limits, and the month is checked
        // before DaysInMonth, which throws on an out-of-range month; February 29 in a non-leap
        // year fails because DaysInMonth returns 28.
        if (iYear < DateTime.MinValue.Year || iYear > DateTime.MaxValue.Year)
        {
            return false;
        }
        if (iMonth < DateTime.MinValue.Month || iMonth > DateTime.MaxValue.Month)
        {
            return false;
        }
        var nIsDays = DateTime.DaysInMonth(iYear, iMonth);
        if (DateTime.MinValue.Day > iDay || iDay > nIsDays)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns if the string is null or whitespace.
    /// </summary>
    public static bool IsNullOrWhiteSpace(string value)
    {
        // Trim removes surrounding whitespace, so a string made only of spaces or tabs compares
        // equal to empty.
        return value == null || value.Trim() == string.Empty;
    }

    public static bool IsEmail(string value)
    {
        // The whole string must be non-space characters, an @, and more non-space characters, so
        // "a@b" passes and "a b@c" fails; Regex.IsMatch throws on a null value.
        if (Regex.IsMatch(value, @"^\S+@\S+$"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Username blacklist according to locale.
    /// </summary>
    public static bool IsUsernameInvalid(string value, JsonNode blacklist)
    {
        // A null blacklist blocks nothing.
        if (blacklist == null) return false;
        Regex regex = null;
        Match match = null;

        for(var i = 0; i < blacklist.Count; i++)
        {
            var locale = blacklist.GetKeys()[i];

            //optimize string matching
            switch(locale)
            {
                // continue moves on to the next locale when the name has no character of that
                // locale's script, and a locale other than these two goes straight to the word
                // checks.
                case "en_US":
                    //detects if any printable ascii characters are found
                    regex = new Regex(@"[\x21-\x7E]+", RegexOptions.Compiled);
                    match = regex.Match(value);
                    if (!match.Success) continue;
                    break;
                case "ja_JP":
                    //detects hiragana & katakana & kanji
                    regex = new Regex(@"[\p{Hiragana}+|\p{Katakana}+]|[\u3400-\u4DB5\u4E00-\u9FCB\uF900-\uFA6A]", RegexOptions.Compiled);
                    match = regex.Match(value);
                    if (!match.Success) continue;
                    break;
            }

            for(var j = 0; j < blacklist[locale].Count; j++)
            {
                var word = blacklist[locale][j].Get<string>();

                switch(locale)
                {
                    case "en_US":
                        //check if word is surrounded by \s or boundary \b
                        var regexString = new StringBuilder();
                        // For the word "ab" this builds (\s*\b\x61{1,}\x62{1,}\b\s*), which also
                        // matches repeated letters such as "aabb" between word boundaries; no
                        // options are set, so matching is case-sensitive.
                        regexString.Append(@"(\s*\b$\b\s*)");
                        regexString.Replace("$", ToHex(word));
                        regex = new Regex(regexString.ToString(), RegexOptions.Compiled);
                        match = regex.Match(value);

                        if (match.Success) return true;
                        break;
                    default:
                        // string.Contains compares ordinally, so case and exact characters must
                        // match.
                        if (value.Contains(word)) return true;
                        break;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Each character becomes \x, its code as at least two uppercase hex digits, and {1,}, so "a"
    /// gives \x61{1,}.
    /// </summary>
    public static string ToHex(string input)
    {
        var stringBuilder = new StringBuilder();

        foreach(var c in input)
        {
            stringBuilder.Append(@"\x");
            stringBuilder.AppendFormat("{0:X2}", (int)c);
            stringBuilder.Append("{1,}");
        }

        return stringBuilder.ToString().Trim();
    }

    /// <summary>
    /// Checks if number is null, converts to '-'.
    /// </summary>
    public static string ConvertNullToHyphen(int? num)
    {
        if (num == null)
        {
            return "-";
        }

        // A non-null value gives its digits, for example 5 gives "5".
        return num.ToString();
    }

    /// <summary>
    /// Checks if number is null, returns null.
    /// </summary>
    public static string ConvertNullToNullString(int? num)
    {
        if (num == null)
        {
            return null;
        }

        return num.ToString();
    }

    /// <summary>
    /// A char counts as one byte when it is in 0 to 128, 0xF8F0 to 0xF8F3, or the halfwidth
    /// katakana range 0xFF61 to 0xFF9F, and every other char counts as two.
    /// </summary>
    public static bool IsChar2Byte(char c)
    {
        return !(c >= 0 && c < 129 || c >= 0xF8F0 && c < 0xF8F4 || c >= 0xFF61 && c < 0xFFA0 || c >= 0xF8F1 && c < 0xF8F4);
    }

    /// <summary>
    /// Adds one per char plus one more for each two-byte char, so "aあ" gives 1 + 2 = 3.
    /// </summary>
    public static int GetByteCount(string self)
    {
        int numByte = 0;
        for (int i = 0; i < self.Length; i++)
        {
            if (IsChar2Byte(self[i]))
                ++numByte;
            ++numByte;
        }
        return numByte;
    }
}
