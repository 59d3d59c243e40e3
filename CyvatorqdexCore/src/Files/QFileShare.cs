using System;

namespace Cyvator.qdex.Core.Files
{
    /// <summary>
    /// Specifies the type of access other FileStreams can have to the same file.
    /// </summary>
    [Flags]
    public enum QFileShare
    {
        /// <summary>
        /// Declines sharing of the current file. Any request to open the file (by this process or another
        /// process) will fail until the file is closed.
        /// </summary>
        None = 0,
        /// <summary>
        /// Allows subsequent deleting of a file.
        /// </summary>
        Delete = 1,
        /// <summary>
        /// Makes the file handle inheritable by child processes. This is not directly supported by Win32.
        /// </summary>
        Inheritable = 2,
        /// <summary>
        /// Allows subsequent opening of the file for reading.
        /// </summary>
        Read = 4,
        /// <summary>
        /// Allows subsequent opening of the file for writing.
        /// </summary>
        Write = 8,
        /// <summary>
        /// Allows subsequent opening of the file for reading or writing.
        /// </summary>
        ReadWrite = 12
    }
}
