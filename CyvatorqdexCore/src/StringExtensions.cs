using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extension methods for the string type.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Checks if the string contains a sub string imposing a case insensitive comparison.
        /// </summary>
        /// <param name="str">String to deliberate in</param>
        /// <param name="compareStr">The substring to look inside 'str'</param>
        public static bool ContainsCaseInsensitive(this string str, string compareStr)
        {
            // An empty search string returns false here, unlike string.Contains, which treats it
            // as always present.
            if (string.IsNullOrEmpty(compareStr) || string.IsNullOrEmpty(str))
                return false;

            return str.IndexOf(compareStr, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool ContainsIgnoreCaseAndNonSpace(this string str, string other)
        {
            if ((str == null) || (other == null)) { return false; }
            // IgnoreNonSpace ignores diacritics, so "resume" matches "résumé"; unlike
            // ContainsCaseInsensitive, an empty other returns true.
            return CultureInfo.InvariantCulture.CompareInfo.IndexOf(str, other, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
        }

        /// <summary>
        /// Converts a string to a <see cref="Stream"/> using <see cref="Encoding.UTF8"/>.
        /// </summary>
        /// <param name="value">The string to convert to a stream.</param>
        /// <returns>The string represented as a <see cref="Stream"/>.</returns>
        public static Stream ToStream(this string value)
            {
            return ToStream(value, Encoding.UTF8);
        }

        /// <summary>
        /// Converts a string to a <see cref="Stream"/> using the specified encoding.
        /// </summary>
        /// <param name="value">The string to convert to a stream.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <returns>The string represented as a <see cref="Stream"/>.</returns>
        public static Stream ToStream(this string value, Encoding encoding)
        {
            // A null value yields an empty stream rather than throwing; the caller owns and
            // disposes the returned stream.
            return new MemoryStream(encoding.GetBytes(value ?? string.Empty));
        }
    }
}
