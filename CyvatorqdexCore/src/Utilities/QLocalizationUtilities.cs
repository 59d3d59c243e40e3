using System;
using System.IO;
using System.Linq;

namespace Cyvator.qdex.Core.Utilities
{
    /// <summary>
    /// Picks the language version of a localized file.
    /// </summary>
    public static class QLocalizationUtilities
    {
        /// <summary>
        /// Finds, in a folder and its subfolders, the file matching a pattern such as "document*.xml"
        /// that best fits a locale. The part that the '*' stands for names the locale, after a '.',
        /// '_' or '-': "document.fr-ca.xml", "document_fr.xml". Preferred in turn are the file for the
        /// whole locale ("fr-ca"), the file for its language ("fr"), the file with no locale
        /// ("document.xml"), and any other match.
        /// </summary>
        /// <param name="searchPattern">The file name pattern, with one '*' where the locale goes.</param>
        /// <param name="startPath">The folder to search.</param>
        /// <param name="locale">The locale, e.g. "en-us"; may be null.</param>
        /// <returns>The full path of the file, or null if no file matches.</returns>
        public static string GetLocalizedResourcePath(string searchPattern, string startPath, string locale)
        {
            if (string.IsNullOrEmpty(startPath) || !Directory.Exists(startPath))
            {
                return null;
            }

            // Shallower files first, then by name, so the choice does not depend on the file system.
            var paths = Directory.GetFiles(startPath, searchPattern, SearchOption.AllDirectories)
                .OrderBy(p => p.Count(c => c == Path.DirectorySeparatorChar))
                .ThenBy(p => p, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (paths.Count == 0)
            {
                return null;
            }

            var star = searchPattern.IndexOf('*');
            var prefixLength = star < 0 ? searchPattern.Length : star;
            var suffixLength = star < 0 ? 0 : searchPattern.Length - star - 1;
            var wholeLocale = NormalizeLocale(locale);
            var language = wholeLocale.Split('-')[0];

            string languageMatch = null;
            string neutralMatch = null;
            foreach (var path in paths)
            {
                var fileName = Path.GetFileName(path);
                var fileLocale = NormalizeLocale(fileName.Substring(prefixLength, Math.Max(0, fileName.Length - prefixLength - suffixLength)).TrimStart('.', '_', '-'));
                if (fileLocale.Length == 0)
                {
                    neutralMatch = neutralMatch ?? path;
                }
                else if (wholeLocale.Length > 0 && fileLocale == wholeLocale)
                {
                    return path;
                }
                else if (language.Length > 0 && fileLocale == language)
                {
                    languageMatch = languageMatch ?? path;
                }
            }
            return languageMatch ?? neutralMatch ?? paths[0];
        }

        /// <summary>
        /// Lower case, with '-' between the language and the region.
        /// </summary>
        private static string NormalizeLocale(string locale)
        {
            return (locale ?? string.Empty).Trim().Replace('_', '-').ToLowerInvariant();
        }
    }
}
