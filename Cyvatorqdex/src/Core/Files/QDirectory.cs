using System;
using System.Collections.Generic;
using System.IO;

namespace Cyvator.qdex.Core.Files
{
  /// <summary>
  /// Platform implementation of IQDirectory that forwards each call to System.IO.Directory, so
  /// paths, patterns and exceptions follow that class.
  /// </summary>
  public class QDirectory : IQDirectory
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="QDirectory"/> class. 
    /// </summary>
    public QDirectory()
    {

    }

    /// <summary>
    /// Maps by member name rather than numeric value, so each QSearchOption member must have a
    /// SearchOption member spelled the same or Enum.Parse throws ArgumentException.
    /// </summary>
    internal static SearchOption GetSearchOption(QSearchOption option)
    {
      return (SearchOption)Enum.Parse(typeof(SearchOption), option.ToString());
    }

    /// <summary>
    /// Gets the platform dependent directory separator.
    /// </summary>
    /// <value>
    /// The directory separator for the platform.
    /// </value>
    public char DirectorySeparatorChar
    {
      get { return Path.DirectorySeparatorChar; }
    }

    
    /// <summary>
    /// Creates the directory.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    /// Information on the newly created directory.
    /// </returns>
    public IQDirectoryInfo CreateDirectory(string path)
    {
      // Directory.CreateDirectory also creates missing parents and returns the existing directory
      // if it is already there, so this does not fail on a duplicate.
      return new QDirectoryInfo(Directory.CreateDirectory(path));
    }

    /// <summary>
    /// Deletes the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="recursive">if set to <c>true</c> [recursive].</param>
    public void Delete(string path, bool recursive = false)
    {
      // With recursive false, a directory that still has entries throws IOException instead of
      // being emptied.
      Directory.Delete(path, recursive);
    }

    /// <summary>
    /// Enumerates the directories.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="pattern">The pattern.</param>
    /// <param name="searchOption">The search option.</param>
    /// <returns>
    /// The directories located.
    /// </returns>
    public IEnumerable<string> EnumerateDirectories(string path, string pattern = "*", QSearchOption searchOption = QSearchOption.TopDirectoryOnly)
    {
      // Enumeration is lazy, so a missing path or access error may surface only when the caller
      // starts iterating.
      return Directory.EnumerateDirectories(path, pattern, GetSearchOption(searchOption));
    }

    /// <summary>
    /// Enumerates the files.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="pattern">The pattern.</param>
    /// <param name="searchOption">The search option.</param>
    /// <returns>
    /// The files located.
    /// </returns>
    public IEnumerable<string> EnumerateFiles(string path, string pattern = "*", QSearchOption searchOption = QSearchOption.TopDirectoryOnly)
    {
      return  Directory.EnumerateFiles(path, pattern, GetSearchOption(searchOption));
    }

    /// <summary>
    /// Enumerates the files and/or directories in the path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="pattern">The pattern.</param>
    /// <param name="searchOption">The search option.</param>
    /// <returns>
    /// The file system objects located.
    /// </returns>
    public IEnumerable<string> EnumerateFileSystemEntries(string path, string pattern = "*",
      QSearchOption searchOption = QSearchOption.TopDirectoryOnly)
    {
      return Directory.EnumerateFileSystemEntries(path, pattern, GetSearchOption(searchOption));
    }

    /// <summary>
    /// Determines whether the specified path exists.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    /// Whether the path exists, or not.
    /// </returns>
    public bool Exists(string path)
    {
      return Directory.Exists(path);
    }

    /// <summary>
    /// Gets the directory info.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    /// The directory information.
    /// </returns>
    public IQDirectoryInfo GetDirectoryInfo(string path)
    {
        // No check is made here; the returned info may describe a directory that does not exist,
        // which Exists reports.
        return new QDirectoryInfo(path); 
    }

    /// <summary>
    /// Gets the parent.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    /// The parent directory.
    /// </returns>
    public IQDirectoryInfo GetParent(string path)
    {
      // Directory.GetParent returns null for a root path, and that null is returned as null
      // rather than wrapped.
      DirectoryInfo parent = Directory.GetParent(path);
      return parent == null ? null : new QDirectoryInfo(parent);
    }

    /// <summary>
    /// Gets the files.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    /// The files at the path.
    /// </returns>
    public string[] GetFiles(string path)
    {
      // Unlike EnumerateFiles, this reads the whole listing into an array before returning.
      return Directory.GetFiles(path); 
    }

    /// <summary>
    /// Gets the files.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="searchPattern">The search pattern.</param>
    /// <param name="searchOption">The search option.</param>
    /// <returns>
    /// The files found at the path based on the pattern and search option.
    /// </returns>
    public string[] GetFiles(string path, string searchPattern, QSearchOption searchOption = QSearchOption.TopDirectoryOnly)
    {
      return Directory.GetFiles(path, searchPattern, GetSearchOption(searchOption));
    }

    /// <summary>
    /// Moves the directory sourceDir to destDir.
    /// </summary>
    /// <param name="sourceDirName">The current path of the directory to move..</param>
    /// <param name="destDirName">The path to the new location for sourceDirName. 
    /// This cannot be the path of an existing directory. If your app requires an 
    /// alternative directory name, use the System.IO.Directory.Exists(System.String) 
    /// method to determine whether the directory already exists.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="sourceDirName"/> is null or 
    /// <paramref name="destDirName"/> is null.</exception>
    /// <exception cref="System.ArgumentException">sourceDirName or destDirName path is 
    /// sourceDirName or destDirName is System.String.Empty</exception>
    /// <exception cref="System.IO.IOException">The destination directory already exists. -or- 
    /// The sourceDirName and destDirName parameters refer to the same file or directory. -or- 
    /// The path defined in sourceDirName or destDirName is not valid.</exception>
    public void Move(string sourceDirName, string destDirName)
    {
        // The destination must not already exist; the call throws IOException rather than merging
        // or overwriting.
        Directory.Move(sourceDirName, destDirName);
    }
  }
}
