/*
 * Wraps directory operations addressed by path. Creation, lookup and parent access return
 * IQDirectoryInfo objects, while enumeration and GetFiles return plain path strings.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Files
{
    public interface IQDirectory
    {
        char DirectorySeparatorChar { get; }

        IQDirectoryInfo CreateDirectory(string path);

        /// <summary>
        /// recursive defaults to false.
        /// </summary>
        void Delete(string path, bool recursive = false);

        /// <summary>
        /// The enumeration methods default to the pattern "*" and QSearchOption.TopDirectoryOnly,
        /// so without arguments they list only the given directory's own entries.
        /// </summary>
        IEnumerable<string> EnumerateDirectories(string path, string pattern = "*", QSearchOption searchOption = QSearchOption.TopDirectoryOnly);

        IEnumerable<string> EnumerateFiles(string path, string pattern = "*", QSearchOption searchOption = QSearchOption.TopDirectoryOnly);

        IEnumerable<string> EnumerateFileSystemEntries(string path, string pattern = "*", QSearchOption searchOption = QSearchOption.TopDirectoryOnly);

        bool Exists(string path);

        IQDirectoryInfo GetDirectoryInfo(string path);

        IQDirectoryInfo GetParent(string path);

        string[] GetFiles(string path);

        /// <summary>
        /// Unlike the one-argument GetFiles, this overload also takes a search pattern and a search
        /// option that defaults to the top directory only.
        /// </summary>
        string[] GetFiles(string path, string searchPattern, QSearchOption searchOption = QSearchOption.TopDirectoryOnly);

        void Move(string sourceDirName, string destDirName);
    }
}
