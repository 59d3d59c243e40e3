/*
 * Represents one directory as an object, offering IQDirectory's calls without a path argument and
 * returning IQDirectoryInfo and IQFileInfo objects instead of strings.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Files
{
    public interface IQDirectoryInfo
    {
        IQDirectoryInfo CreateSubdirectory(string path);

        void Delete(bool recursive = false);

        void Create();

        IQFileInfo[] GetFiles();

        IQFileInfo[] GetFiles(string searchPattern);

        /// <summary>
        /// These defaults match IQDirectory's: the pattern "*" and the top directory only.
        /// </summary>
        IEnumerable<IQDirectoryInfo> EnumerateDirectories(string pattern = "*", QSearchOption searchOption = QSearchOption.TopDirectoryOnly);

        IEnumerable<IQFileInfo> EnumerateFiles(string pattern = "*", QSearchOption searchOption = QSearchOption.TopDirectoryOnly);

        void Refresh();

        bool Exists { get; }

        string Name { get; }

        string FullName { get; }
    }
}
