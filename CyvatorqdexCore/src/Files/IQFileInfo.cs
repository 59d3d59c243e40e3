/*
 * Represents one file as an object. It exposes the file's directory, name parts, length, read-only
 * flag, and timestamps in both local and UTC form. It also offers instance versions of IQFile's
 * create, copy, move, delete, encrypt and open calls.
 */
using System;
using System.IO;

namespace Cyvator.qdex.Core.Files
{
    public interface IQFileInfo
    {
        IQDirectoryInfo Directory { get; }

        string DirectoryName { get; }

        bool Exists { get; }

        string Extension { get; }

        string FullName { get; }

        string Name { get; }

        bool IsReadOnly { get; }

        long Length { get; }

        StreamWriter AppendText();
        /// <summary>
        /// CopyTo returns an IQFileInfo, and overwrite defaults to false.
        /// </summary>
        IQFileInfo CopyTo(string destination, bool overwrite = false);
        Stream Create();
        StreamWriter CreateText();
        void Decrypt();
        void Delete();
        void Encrypt();
        void MoveTo(string destination);
        /// <summary>
        /// Open uses the same defaults as IQFile.Open: mode Open, read-write access and no sharing.
        /// </summary>
        Stream Open(QFileMode mode = QFileMode.Open, QFileAccess access = QFileAccess.ReadWrite, QFileShare share = QFileShare.None);
        Stream OpenRead();
        StreamReader OpenText();
        Stream OpenWrite();

        void Refresh();

        DateTime CreationTime { get; }
        DateTime LastWriteTime { get; }
        DateTime LastAccessTime { get; }

        DateTime CreationTimeUtc { get; }
        DateTime LastWriteTimeUtc { get; }
        DateTime LastAccessTimeUtc { get; }
    }
}
