/*
 * Opens a stream for a URI. File URIs become a FileStream whose mode, access, sharing, buffer size
 * and async flag can be set through query options, and other schemes are passed to QXmlResolver.
 * Options are key=value pairs separated by commas or semicolons and read case-insensitively;
 * unknown keys and pairs without exactly one '=' are ignored. With no options an existing file is
 * opened read-only, shared for reading, with a 4096-byte buffer.
 */
using System;
using System.IO;
using System.Xml;
using Cyvator.qdex.Core.Parser;

namespace Cyvator.qdex.Core {
  public class QUriResolver : IQUriResolver {
    private QXmlResolver resolver;

    public QUriResolver() {
      resolver = new QXmlResolver();
    }

    private Stream GetFileStream(Uri uri) {
      var mode = FileMode.Open;
      var access = FileAccess.Read;
      var share = FileShare.Read;
      var bufferSize = 4096;
      var useAsync = false;

      // Query includes the leading '?', so a length of 1 means an empty query;
      // '?mode=append;access=w' opens the file for appending with write access.
      if (uri.Query.Length > 1) {
        foreach (var option in uri.Query.Substring(1).Split(new char[] { ',', ';' })) {
          var pair = option.Split('=');
          if (pair.Length != 2) {
            continue;
          }
          var value = pair[1].Trim().ToLower();
          var key = pair[0].Trim().ToLower();
          switch (key) {
            case "mode": {
                switch (value) {
                  case "openorcreate":
                  case "openalways":
                    mode = FileMode.OpenOrCreate;
                    break;
                  case "truncate":
                  case "trunc":
                    mode = FileMode.Truncate;
                    break;
                  case "append":
                    mode = FileMode.Append;
                    break;
                  case "create":
                    mode = FileMode.Create;
                    break;
                  case "createnew":
                  case "new":
                    mode = FileMode.CreateNew;
                    break;
                  default:
                    // An unknown mode value falls back to Open rather than keeping a mode set by
                    // an earlier option.
                    mode = FileMode.Open;
                    break;
                }
                break;
              }
            case "access": {
                // Unknown access values leave the current access unchanged.
                switch (value) {
                  case "read":
                  case "r":
                    access = FileAccess.Read;
                    break;
                  case "write":
                  case "w":
                    access = FileAccess.Write;
                    break;
                  case "readwrite":
                  case "rw":
                    access = FileAccess.ReadWrite;
                    break;
                }
                break;
              }
            case "share": {
                // Sharing starts from None and each '+'-separated part is ORed in, so
                // 'share=read+delete' gives Read|Delete; any unrecognised part, 'read' included,
                // adds Read.
                share = FileShare.None;
                // The value is already lowercase, so an encoded '%2B' matches here as well.
                foreach (var part in value.Replace("%2b", "+").Split('+')) {
                  switch (part.Trim()) {
                    case "write":
                    case "w":
                      share |= FileShare.Write;
                      break;
                    case "readwrite":
                    case "rw":
                      share |= FileShare.ReadWrite;
                      break;
                    case "none":
                    case "n":
                      share |= FileShare.None;
                      break;
                    case "delete":
                    case "d":
                      share |= FileShare.Delete;
                      break;
                    case "inheritable":
                    case "i":
                      share |= FileShare.Inheritable;
                      break;
                    default:
                      share |= FileShare.Read;
                      break;
                  }
                }
                break;
              }
            case "buffersize":
            case "bufsize": {
                // int.Parse throws FormatException on a non-numeric value.
                bufferSize = int.Parse(value);
                break;
              }
            case "useasync":
            case "async": {
                // XmlConvert.ToBoolean accepts only true, false, 1 or 0 and throws on anything
                // else.
                useAsync = XmlConvert.ToBoolean(value);
                break;
              }
          }
        }
      }

      // LocalPath is used, so the query options never become part of the file name.
      return new FileStream(uri.LocalPath, mode, access, share, bufferSize, useAsync);
    }

    public Stream GetStream(Uri uri) {
      Stream stream;
      if (uri.Scheme == "file" || String.IsNullOrWhiteSpace(uri.Scheme)) {
        stream = GetFileStream(uri);
      } else {
        stream = (Stream)resolver.GetEntity(uri, String.Empty, typeof(Stream));
      }
      return stream;
    }

    public Stream GetStream(string uri) {
      // The string must parse as an absolute URI; a relative path such as 'data/x.bin' makes the
      // Uri constructor throw UriFormatException.
      return GetStream(new Uri(uri));
    }
  }
}
