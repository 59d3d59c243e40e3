namespace Cyvator.qdex.Core.Files
{
    /// <summary>
    /// Specifies how an <see cref="IQFile"/> that points to a file (either on the local file system or relative to a remote path)
    /// is to be opened.
    /// </summary>
    public enum QFileMode
    {
        /// <summary>
        /// Opens the file if it exists and seeks to the end of the file or creates a new file locally or remotely depending on the implementation.
        /// </summary>
        Append,
        /// <summary>
        /// Specifies that the operating system should create a new file. If the file
        /// already exists, it will be overwritten.
        /// </summary>
        Create,
        /// <summary>
        /// Specifies that the operating system should create a new file. If the file
        /// already exists, an <see cref="System.IO.IOException"/> is thrown.
        /// </summary>
        CreateNew,
        /// <summary>
        /// Open an existing file. 
        /// </summary>
        Open,
        /// <summary>
        /// Specifies that the operating system should open a file if it exists;
        /// otherwise, a new file should be created.
        /// </summary>
        OpenOrCreate,
        /// <summary>
        /// Opens an existing file. When the file is opened, it should be truncated
        /// so that its size is zero bytes.
        /// </summary>
        Truncate
    }
}
