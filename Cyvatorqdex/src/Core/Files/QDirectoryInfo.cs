using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cyvator.qdex.Core.Files
{
  /// <summary>
  /// Wraps a single DirectoryInfo; every member reads or changes that instance, so cached values
  /// stay stale until Refresh is called.
  /// </summary>
  public class QDirectoryInfo : IQDirectoryInfo
  {
    private DirectoryInfo directoryInfo;


    /// <summary>
    /// Initializes a new instance of the <see cref="QDirectoryInfo"/> class.
    /// </summary>
    /// <param name="path">The path.</param>
    public QDirectoryInfo(string path)
    {
      directoryInfo = new DirectoryInfo(path);
    }

    /// <summary>
    /// Internal so only this layer can wrap infos it already holds without building a new one from
    /// a path.
    /// </summary>
    internal QDirectoryInfo(DirectoryInfo info)
    {
      directoryInfo = info;
    }

    /// <summary>
    /// Creates the subdirectory.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    /// The information on the new direcotry.
    /// </returns>
    public IQDirectoryInfo CreateSubdirectory(string path)
    {
      return new QDirectoryInfo(directoryInfo.CreateSubdirectory(path));
    }

    /// <summary>
    /// Deletes the specified recursive.
    /// </summary>
    /// <param name="recursive">if set to <c>true</c> [recursive].</param>
    public void Delete(bool recursive = false)
    {
      directoryInfo.Delete(recursive);
    }

    /// <summary>
    /// Creates this directory and any missing parents.
    /// </summary>
    public void Create()
    {
      directoryInfo.Create();
    }

    /// <summary>
    /// Gets the files.
    /// </summary>
    /// <returns>
    /// The files in the directory.
    /// </returns>
    public IQFileInfo[] GetFiles()
    {
      // Each FileInfo is wrapped as it is found, so the array holds QFileInfo objects in the order
      // the file system returned them.
      return directoryInfo.GetFiles().Select(fileInfo => new QFileInfo(fileInfo)).ToArray();
    }

    /// <summary>
    /// Gets the files.
    /// </summary>
    /// <param name="searchPattern">The search pattern.</param>
    /// <returns>
    /// The files in this folder that match the filter.
    /// </returns>
    public IQFileInfo[] GetFiles(string searchPattern)
    {
      return directoryInfo.GetFiles(searchPattern).Select(fileInfo => new QFileInfo(fileInfo)).ToArray();
    }

    /// <summary>
    /// Enumerates the directories.
    /// </summary>
    /// <param name="pattern">The pattern.</param>
    /// <param name="searchOption">The search option.</param>
    /// <returns>
    /// The directories that fit the filter.
    /// </returns>
    public IEnumerable<IQDirectoryInfo> EnumerateDirectories(string pattern = "*", QSearchOption searchOption = QSearchOption.TopDirectoryOnly)
    {
      // Wraps lazily; a new QDirectoryInfo is made each time the sequence is iterated.
      return directoryInfo.EnumerateDirectories(pattern, QDirectory.GetSearchOption(searchOption)).Select(dirInfo => new QDirectoryInfo(dirInfo));
    }

    /// <summary>
    /// Enumerates the files.
    /// </summary>
    /// <param name="pattern">The pattern.</param>
    /// <param name="searchOption">The search option.</param>
    /// <returns>
    /// The files that fit the filter.
    /// </returns>
    public IEnumerable<IQFileInfo> EnumerateFiles(string pattern = "*", 
      QSearchOption searchOption = QSearchOption.TopDirectoryOnly)
    {
      return directoryInfo.EnumerateFiles(pattern, QDirectory.GetSearchOption(searchOption)).Select(fileInfo => new QFileInfo(fileInfo));
    }

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    public void Refresh()
    {
      directoryInfo.Refresh();
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="IQDirectoryInfo"/> exists.
    /// </summary>
    /// <value>
    ///   <c>true</c> if exists; otherwise, <c>false</c>.
    /// </value>
    public bool Exists
    {
      // Cached by DirectoryInfo after first use, so a directory created or deleted elsewhere shows
      // only after Refresh.
      get { return directoryInfo.Exists; }
    }

    /// <summary>
    /// Gets the name of this instance.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name
    {
      get { return directoryInfo.Name; }
    }

    /// <summary>
    /// Gets the full name.
    /// </summary>
    /// <value>
    /// The full name.
    /// </value>
    public string FullName
    {
      get { return directoryInfo.FullName; } 
    }
  }
}
