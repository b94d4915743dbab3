/*
 * Checks for and strips characters judged to be emoji, one UTF-16 char at a time.
 */
using UnityEngine.UI;
using UnityEngine;

public class TextSanitizer
{
    public bool IsClean(string text)
    {
        foreach (char c in text)
        {
            if (IsEmoji(c))
            {
                return false;
            }
        }

        return true;
    }

    public string Sanitize(string text)
    {
        string safeText = string.Empty;

        foreach (char c in text)
        {
            if (IsEmoji(c))
            {
                continue;
            }

            safeText += c;
        }

        return safeText;
    }

    private bool IsEmoji(char c)
    {
        // Any char outside letters, digits, punctuation, symbols, separators and controls counts,
        // such as each half of a surrogate pair or a combining mark.
        return !char.IsLetterOrDigit(c) && !char.IsPunctuation(c) && !char.IsSymbol(c) && !char.IsSeparator(c) && !char.IsControl(c);
    }
}
