/*
 * String helpers that mask all but the trailing characters of a string and add a plural "s".
 */
using System;

namespace TordeNia.Widget.Common
{
    public static class StringExtensions
    {
        public static string Obfuscate(this string s, int charactersToReveal)
        {
            // Null, empty, or strings no longer than the reveal count come back unmasked.
            if (String.IsNullOrEmpty(s) || s.Length <= charactersToReveal)
            {
                return s;
            }

            // Keeps the tail and left-pads with '*' to the original length, e.g. "12345678"
            // revealing 3 gives "*****678".
            return s.Substring(s.Length - charactersToReveal)
                .PadLeft(s.Length, '*');
        }

        public static string Pluralize(this string word, int count)
        {
            // Only a count of exactly 1 stays singular; 0 also gets "s".
            return count == 1 ? word : word + "s";
        }
    }
}
