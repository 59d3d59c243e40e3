using System;

namespace Cyvator.qdex.Core.Files
{
    /// <summary>
    /// Specifies additional file options.
    /// </summary>
    [Flags]
    public enum QFileOptions
    {
        /// <summary>
        /// Indicates that no additional options should be used when creating a File instance.
        /// </summary>
        None = 0,
        /// <summary>
        /// Indicates that a file can be used for asynchronous reading and writing.
        /// </summary>
        Asynchronous = 1,
        /// <summary>
        /// Indicates that the file is automatically deleted when it is no longer in use.
        /// </summary>
        DeleteOnClose = 2,
        /// <summary>
        /// Indicates that the file should be encrypted.
        /// </summary>
        Encrypted = 4,
        /// <summary>
        /// Indicates that a file is accessed randomly.
        /// </summary>
        RandomAccess = 8,
        /// <summary>
        /// Indicates that a file is accessed sequentially from beginning to end.
        /// </summary>
        SequentialScan = 16,
        /// <summary>
        /// Indicates that the system should write data to the disk.
        /// </summary>
        WriteThrough = 32
    }
}
