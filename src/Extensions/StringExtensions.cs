/*
 * Uppercases a string's first character with the current culture; null or empty input returns an
 * empty string.
 */
using System;

namespace EvmeLio.Extensions
{
    public static class StringExtensions
    {
        public static string FirstCharToUpper(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            return char.ToUpper(s[0]) + s.Substring(1);
        }
    }
}
