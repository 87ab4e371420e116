using System;
using System.Text.RegularExpressions;

namespace Lorvaren.Util
{
    public static class StringExtensions
    {
        public static string RemovePrefix(this string text, string prefix, bool ignoreCase = true)
        {
            if (text == null || prefix == null)
                return text;

            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return text.StartsWith(prefix, comparison) ? text.Substring(prefix.Length) : text;
        }

        /// <summary>
        /// Removes the first of the given prefixes that the text starts with.
        /// </summary>
        public static string RemovePrefixes(this string text, bool ignoreCase, params string[] prefixes)
        {
            foreach (var prefix in prefixes)
            {
                var result = text.RemovePrefix(prefix, ignoreCase);
                if (!ReferenceEquals(result, text))
                    return result;
            }

            return text;
        }

        public static string ToSingleWhitespaces(this string text)
        {
            return text == null ? null : Regex.Replace(text, @"\s+", " ");
        }
    }
}
