using System;

namespace BelsaNex.ClientFramework.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Ordinal prefix test, without the culture rules of the plain StartsWith(string).
        /// </summary>
        public static bool StartsWithFast(this string text, string prefix)
        {
            return text.StartsWith(prefix, StringComparison.Ordinal);
        }
    }
}
