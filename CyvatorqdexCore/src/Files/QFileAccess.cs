using System;

namespace Cyvator.qdex.Core.Files
{
    /// <summary>
    /// Specifies the operations that can be performed on a file.
    /// </summary>
    [Flags]
    public enum QFileAccess
    {
        /// <summary>
        /// Read access to the file. Data can be read from the file.
        /// </summary>
        Read = 1,
        /// <summary>
        /// Write access to the file. Data can be written to the file.
        /// </summary>
        Write = 2,
        /// <summary>
        /// Read and write access to the file. Data can be written to and read from the file.
        /// </summary>
        ReadWrite = 3
    }
}
