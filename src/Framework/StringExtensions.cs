/*
 * String helpers for taking the tail of a string, hiding a SAS URI's signature except for a short
 * tail of it, and replacing only the first or last ordinal match of a substring.
 */
namespace BrisaTec.Sys.Io.Cloud.Framework
{
    using System;
    using System.Linq;

    internal static class StringExtensions
    {
        #region Public Methods

        /// <summary>
        /// Reverses, takes and reverses back to keep the last count characters; null stays null, a
        /// count above the length returns the whole string, and "abcdef" with 3 gives "def".
        /// </summary>
        public static string TakeLast(this string value, int count)
        {
            if (value == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var takeAmount = Math.Min(count, value.Length);
            return new string(value.Reverse().Take(takeAmount).Reverse().ToArray());
        }

        /// <summary>
        /// Keeps everything before "sig=" and replaces the rest with "sig=xxxxx" plus that rest's
        /// last 8 characters, so "...&amp;sig=abcdefghijkl" becomes "...&amp;sig=xxxxxefghijkl";
        /// the input must contain "sig=".
        /// </summary>
        public static string MaskSasUri(this string sasUri)
        {
            var index = sasUri.IndexOf("sig=", StringComparison.Ordinal);
            var uriToKeep = sasUri.Substring(0, index);

            var signatureToProtect = sasUri.Substring(index);
            var signatureEntropy = TakeLast(signatureToProtect, 8);

            var maskedUri = uriToKeep + "sig=xxxxx" + signatureEntropy;
            return maskedUri;
        }

        /// <summary>
        /// find must occur in value, because IndexOf returns -1 otherwise and Remove then throws.
        /// </summary>
        public static string ReplaceFirstOccurrence(this string value, string find, string replace)
        {
            int index = value.IndexOf(find, StringComparison.Ordinal);

            return value
                .Remove(index, find.Length)
                .Insert(index, replace);
        }

        public static string ReplaceLastOccurrence(this string value, string find, string replace)
        {
            int index = value.LastIndexOf(find, StringComparison.Ordinal);

            return value
                .Remove(index, find.Length)
                .Insert(index, replace);
        }

        #endregion
    }
}
