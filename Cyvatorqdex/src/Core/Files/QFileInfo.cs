using System;
using System.Collections.Generic;
using System.IO;

namespace Cyvator.qdex.Core.Files
{
  /// <summary>
  /// Wraps a single FileInfo; property values are cached by it and need Refresh after outside
  /// changes.
  /// </summary>
  public class QFileInfo : IQFileInfo
  {
    private FileInfo fileInfo;


    /// <summary>
    /// Initializes a new instance of the <see cref="QFileInfo"/> class.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <exception cref="System.ArgumentException">
    /// The file path is empty, contains only white spaces, or contains one or more of the invalid characters defined in GetInvalidPathChars.
    /// </exception>
    /// <exception cref="System.ArgumentNullException">The file path is null.</exception>
    /// <exception cref="System.NotSupportedException">The file path contains a colon (:) in the middle of the string.</exception>
    /// <exception cref="System.IO.PathTooLongException">The file path exceeds the system-defined maximum length.</exception>
    public QFileInfo(string filename)
    {
      fileInfo = new FileInfo(filename);
    }

    /// <summary>
    /// Internal so directory listings can wrap infos they already hold.
    /// </summary>
    internal QFileInfo(FileInfo fileInfo)
    {
      this.fileInfo = fileInfo;
    }

    public StreamWriter AppendText()
    {
      return fileInfo.AppendText();
    }

    public IQFileInfo CopyTo(string destination, bool overwrite = false)
    {
      // Returns the new copy's info, not this one, which still points at the source file.
      return new QFileInfo(fileInfo.CopyTo(destination, overwrite));
    }

    public Stream Create()
    {
      return fileInfo.Create();
    }

    public StreamWriter CreateText()
    {
      return fileInfo.CreateText();
    }

    public void Decrypt()
    {
      fileInfo.Decrypt();
    }

    public void Delete()
    {
      fileInfo.Delete();
    }

    public void Encrypt()
    {
      fileInfo.Encrypt();
    }

    public void MoveTo(string destination)
    {
      // After the move the wrapped FileInfo refers to the destination path.
      fileInfo.MoveTo(destination);
    }

    public Stream Open(QFileMode mode = QFileMode.OpenOrCreate, QFileAccess access = QFileAccess.ReadWrite, QFileShare share = QFileShare.None)
    {
      // Name-based mapping, as in QFile.Open, so the Q enums must mirror FileMode, FileAccess and
      // FileShare names.
      var actualMode = (FileMode)Enum.Parse(typeof(FileMode), mode.ToString());
      var actualAccess = (FileAccess)Enum.Parse(typeof(FileAccess), access.ToString());
      var actualShare = (FileShare)Enum.Parse(typeof(FileShare), share.ToString());

      return fileInfo.Open(actualMode, actualAccess, actualShare);
    }

    public Stream OpenRead()
    {
      return fileInfo.OpenRead();
    }

    public StreamReader OpenText()
    {
      return fileInfo.OpenText();
    }

    public Stream OpenWrite()
    {
      return fileInfo.OpenWrite();
    }

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    public void Refresh()
    {
        fileInfo.Refresh();
    }

    /// <summary>
    /// Gets the creation time.
    /// </summary>
    /// <value>
    /// The creation time.
    /// </value>
    public DateTime CreationTime
    {
      get { return fileInfo.CreationTime; }
    }

    /// <summary>
    /// Gets the last write time.
    /// </summary>
    /// <value>
    /// The last write time.
    /// </value>
    public DateTime LastWriteTime
    {
      get { return fileInfo.LastWriteTime; ; }
    }

    /// <summary>
    /// Gets the last access time.
    /// </summary>
    /// <value>
    /// The last access time.
    /// </value>
    public DateTime LastAccessTime
    {
      get { return fileInfo.LastAccessTime; ; }
    }

    /// <summary>
    /// Gets the creation time UTC.
    /// </summary>
    /// <value>
    /// The creation time UTC.
    /// </value>
    public DateTime CreationTimeUtc
    {
      get { return fileInfo.CreationTimeUtc; ; }
    }

    /// <summary>
    /// Gets the last write time UTC.
    /// </summary>
    /// <value>
    /// The last write time UTC.
    /// </value>
    public DateTime LastWriteTimeUtc
    {
      get { return fileInfo.LastWriteTimeUtc; ; }
    }

    /// <summary>
    /// Gets the last access time UTC.
    /// </summary>
    /// <value>
    /// The last access time UTC.
    /// </value>
    public DateTime LastAccessTimeUtc
    {
      get { return fileInfo.LastAccessTimeUtc; ; }
    }

    /// <summary>
    /// Gets the directory.
    /// </summary>
    /// <value>
    /// The directory.
    /// </value>
    public IQDirectoryInfo Directory
    {
      // Creates a new wrapper on every read.
      get { return new QDirectoryInfo(fileInfo.Directory);  }
    }

    /// <summary>
    /// Gets the name of the directory.
    /// </summary>
    /// <value>
    /// The name of the directory.
    /// </value>
    public string DirectoryName
    {
      get { return fileInfo.DirectoryName; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="QFileInfo"/> exists.
    /// </summary>
    /// <value>
    ///   <c>true</c> if exists; otherwise, <c>false</c>.
    /// </value>
    public bool Exists
    {
      get { return fileInfo.Exists; }
    }

    /// <summary>
    /// Gets the extension.
    /// </summary>
    /// <value>
    /// The extension.
    /// </value>
    public string Extension
    {
        get { return fileInfo.Extension; }
    }

    /// <summary>
    /// Gets the full filename of this instance.
    /// </summary>
    /// <value>
    /// The full name - path and filename.
    /// </value>
    public string FullName
    {
        get { return fileInfo.FullName; }
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name
    {
        get { return fileInfo.Name; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    public bool IsReadOnly
    {
        get { return fileInfo.IsReadOnly; }
    }

    /// <summary>
    /// Gets the length.
    /// </summary>
    /// <value>
    /// The length.
    /// </value>
    public long Length
    {
        // Throws FileNotFoundException when the file does not exist, unlike Exists.
        get { return fileInfo.Length; }
    }    
  }
}
