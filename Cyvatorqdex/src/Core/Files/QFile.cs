/*
 * Passes file operations straight to System.IO.File, with two additions: a null encoding argument
 * becomes Encoding.UTF8 before the call, and the QFileMode, QFileAccess and QFileShare arguments
 * of Open are converted to their System.IO enums by member name. The class holds no state. Streams
 * and readers it returns belong to the caller, who must dispose them to release the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cyvator.qdex.Core.Files
{
  public class QFile : IQFile
  {
    public QFile()
    {

    }

    /// <summary>
    /// Maps by name rather than by numeric value, so a QFileOptions member with no FileOptions
    /// member of the same name makes Enum.Parse throw ArgumentException.
    /// </summary>
    private FileOptions GetFileOptions(QFileOptions options)
    {
      return (FileOptions)Enum.Parse(typeof(FileOptions), options.ToString());
    }

    public void AppendAllLines(string path, IEnumerable<string> contents, Encoding encoding = null)
    {
      // A null encoding falls back to UTF-8 here and in every other text method of this class, so
      // the default is the same whichever method is called.
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      File.AppendAllLines(path, contents, encoding);
    }

    public void AppendAllText(string path, string contents, Encoding encoding = null)
    {
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      File.AppendAllText(path, contents, encoding);
    }

    public void Copy(string source, string destination, bool overwrite = false)
    {
      File.Copy(source, destination, overwrite);
    }

    /// <summary>
    /// The 4096-byte buffer applies only when the caller gives no size; an existing file is
    /// truncated.
    /// </summary>
    public Stream Create(string path, int bufferSize = 4096)
    {
      return File.Create(path, bufferSize);
    }

    public StreamWriter CreateText(string path)
    {
      return File.CreateText(path);
    }

    public void Decrypt(string path)
    {
      File.Decrypt(path);
    }

    public void Delete(string path)
    {
      File.Delete(path);
    }

    public void Encrypt(string path)
    {
      File.Encrypt(path);
    }

    public bool Exists(string path)
    {
      return File.Exists(path);
    }

    public IQFileInfo GetFileInfo(string path)
    {
      return new QFileInfo(path);
    }

    public void Move(string source, string destination)
    {
      File.Move(source, destination);
    }

    /// <summary>
    /// The defaults open or create the file for reading and writing with sharing None, so no other
    /// handle can open it until this stream is disposed.
    /// </summary>
    public Stream Open(string path, QFileMode mode = QFileMode.OpenOrCreate, QFileAccess access = QFileAccess.ReadWrite,
      QFileShare share = QFileShare.None)
    {
      // Example: QFileMode.OpenOrCreate gives the string OpenOrCreate, which parses to
      // FileMode.OpenOrCreate; a name absent from FileMode throws ArgumentException.
      var actualMode = (FileMode) Enum.Parse(typeof (FileMode), mode.ToString());
      var actualAccess = (FileAccess) Enum.Parse(typeof (FileAccess), access.ToString());
      var actualShare = (FileShare) Enum.Parse(typeof (FileShare), share.ToString());

      return File.Open(path, actualMode, actualAccess, actualShare);
    }

    public Stream OpenRead(string path)
    {
      return File.OpenRead(path);
    }

    public StreamReader OpenText(string path)
    {
      return File.OpenText(path);
    }

    public Stream OpenWrite(string path)
    {
      return File.OpenWrite(path);
    }

    public byte[] ReadAllBytes(string path)
    {
      return File.ReadAllBytes(path);
    }

    public string[] ReadAllLines(string path, Encoding encoding = null)
    {
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      return File.ReadAllLines(path, encoding);
    }

    public string ReadAllText(string path, Encoding encoding = null)
    {
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      return File.ReadAllText(path, encoding);
    }

    public IEnumerable<string> ReadLines(string path, Encoding encoding = null)
    {
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      // Lines are read as the result is enumerated, so the file stays open until the enumeration
      // ends or is disposed.
      return File.ReadLines(path, encoding);
    }

    public void WriteAllBytes(string path, byte[] bytes)
    {
      File.WriteAllBytes(path, bytes);
    }

    public void WriteAllLines(string path, string[] lines, Encoding encoding = null)
    {
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      File.WriteAllLines(path, lines, encoding);
    }

    public void WriteAllLines(string path, IEnumerable<string> lines, Encoding encoding = null)
    {
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      File.WriteAllLines(path, lines, encoding);
    }

    public void WriteAllText(string path, string contents, Encoding encoding = null)
    {
      if (encoding == null)
      {
        encoding = Encoding.UTF8;
      }
      System.IO.File.WriteAllText(path, contents, encoding);
    }
  }
}
