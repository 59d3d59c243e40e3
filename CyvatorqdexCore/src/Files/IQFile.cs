/*
 * Wraps whole-file operations addressed by path: reading and writing text, lines and bytes,
 * appending, copying, moving, deleting, encrypting and decrypting, and opening streams. Every
 * encoding parameter is optional and defaults to null.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cyvator.qdex.Core.Files
{
    public interface IQFile
    {
        void AppendAllLines(string path, IEnumerable<string> contents, Encoding encoding = null);
        void AppendAllText(string path, string contents, Encoding encoding = null);
        /// <summary>
        /// overwrite defaults to false.
        /// </summary>
        void Copy(string source, string destination, bool overwrite = false);
        /// <summary>
        /// bufferSize defaults to 4096.
        /// </summary>
        Stream Create(string path, int bufferSize = 4096);
        StreamWriter CreateText(string path);
        void Decrypt(string path);
        void Delete(string path);
        void Encrypt(string path);
        bool Exists(string path);
        IQFileInfo GetFileInfo(string path);
        void Move(string source, string destination);
        /// <summary>
        /// Called with only a path, Open uses QFileMode.Open, QFileAccess.ReadWrite and
        /// QFileShare.None.
        /// </summary>
        Stream Open(string path, QFileMode mode = QFileMode.Open, QFileAccess access = QFileAccess.ReadWrite, QFileShare share = QFileShare.None);
        Stream OpenRead(string path);
        StreamReader OpenText(string path);
        Stream OpenWrite(string path);
        byte[] ReadAllBytes(string path);
        string[] ReadAllLines(string path, Encoding encoding = null);
        string ReadAllText(string path, Encoding encoding = null);
        /// <summary>
        /// Returns an IEnumerable, where ReadAllLines returns a string array.
        /// </summary>
        IEnumerable<string> ReadLines(string path, Encoding encoding = null);
        void WriteAllBytes(string path, byte[] bytes);
        void WriteAllLines(string path, string[] lines, Encoding encoding = null);
        void WriteAllLines(string path, IEnumerable<string> lines, Encoding encoding = null);
        void WriteAllText(string path, string contents, Encoding encoding = null);
    }
}
