/*
 * Adapts a file stream, opened through the IQFile service, to the client stream driver interface
 * so that scatter/gather reads and writes go to a file. Connect parses optional mode and share
 * settings from the URI query, resolves the local path through the file manager, and opens the
 * stream. Read, Write, Close and Dispose all use that one stream. Listen and Accept throw
 * NotSupportedException. Access reports the access chosen by the last Connect, or Read before any
 * Connect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cyvator.qdex.Core.Files;
using Unity;

namespace Cyvator.qdex.Core.Communications
{
    public class QCommFile : IQClientStreamDriver
    {
        System.IO.Stream file;
        /// <summary>
        /// Shared by all instances. The container is only asked for IQFile when Value is first
        /// read, which happens in the first Connect.
        /// </summary>
        static Lazy<IQFile> files;
        /// <summary>
        /// Set by Connect and exposed through Access.
        /// </summary>
        QFileAccess access;

        static QCommFile()
        {
            files = new Lazy<IQFile>(() => QContext.Container.Resolve<IQFile>());
        }

        public QCommFile()
        {
            access = QFileAccess.Read;
        }

        public QFileAccess Access
        {
            get { return access; }
        }

        public void Connect(Uri uri, CancellationToken token)
        {
            var mode   = QFileMode.Open;
            var share  = QFileShare.None;

            // Reset here so that a second Connect without a mode option falls back to read access.
            access = QFileAccess.Read;

            // Matches r, w or a with an optional "+", quoted or not. For example, "?mode='a+'"
            // gives Append with ReadWrite. Only the first match is used, and the pattern is
            // case-sensitive.
            var match = System.Text.RegularExpressions.Regex.Match(uri.Query, "mode\\s*=\\s*['\"]?([rwa]\\+?)['\"]?");
            if(match.Success && match.Groups.Count > 1)
            {
                // "r" opens an existing file, "w" creates one, and "a" appends. A trailing "+"
                // widens the access to ReadWrite.
                switch(match.Groups[1].Value.ToLowerInvariant())
                {
                    case "r" :
                        mode   = QFileMode.Open;
                        access = QFileAccess.Read;
                        break;                    
                    case "r+" :
                        mode   = QFileMode.Open;
                        access = QFileAccess.ReadWrite;
                        break;
                    case "w" :
                        mode   = QFileMode.Create;
                        access = QFileAccess.Write;
                        break;
                    case "w+" :
                        mode   = QFileMode.Create;
                        access = QFileAccess.ReadWrite;
                        break;
                    case "a" :
                        mode   = QFileMode.Append;
                        access = QFileAccess.Write;
                        break;
                    case "a+" :
                        mode   = QFileMode.Append;
                        access = QFileAccess.ReadWrite;
                        break;
                    default :
                        mode   = QFileMode.Open;
                        access = QFileAccess.Read;
                        break;                    
                }
            }

            // The alternation tries "rw" before "r", so "share=rw" yields ReadWrite instead of
            // stopping at "r". "no", or no share option at all, leaves None.
            match = System.Text.RegularExpressions.Regex.Match(uri.Query, "share\\s*=\\s*['\"]?(rw|r|w|no)['\"]?");
            if(match.Success && match.Groups.Count > 1)
            {
                switch(match.Groups[1].Value.ToLowerInvariant())
                {
                    case "r" :
                        share = QFileShare.Read;
                        break;                    
                    case "w" :
                        share = QFileShare.Write;
                        break;
                    case "rw" :
                        share = QFileShare.ReadWrite;
                        break;
                    default :
                        share = QFileShare.None;
                        break;                    
                }
            }
            
            bool isRoot;
            // The local path is resolved through the file manager. The isRoot result is not
            // used.
            string filepath = QContext.FileManager.GetFullPath(uri.LocalPath, out isRoot);
            file = files.Value.Open(filepath, mode, access, share);
        }

        public void Listen(Uri uri)
        {
            throw new NotSupportedException();
        }

        public IQClientStreamDriver Accept()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fills the segments in order and stops at the first one that comes back short, so no data
        /// lands in a later segment after a gap. For example, segments of 10 and 6 bytes with 4
        /// bytes left in the file return 4. At end of file the result is 0.
        /// </summary>
        public int Read(IList<ArraySegment<byte>> bufferList, CancellationToken token)
        {
            var result = 0;
            int count;
            foreach(var b in bufferList)
            {
                count  = file.Read(b.Array, b.Offset, b.Count);
                result += count;
                if(count < b.Count)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Writes each segment in full and returns the sum of the segment counts.
        /// </summary>
        public int Write(IList<ArraySegment<byte>> bufferList, CancellationToken token)
        {
            var result = 0;
            foreach(var b in bufferList)
            {
                file.Write(b.Array, b.Offset, b.Count);
                result += b.Count;
            }
            return result;
        }
        
        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
			Dispose(true);
        	GC.SuppressFinalize(this);
        }

		/// <summary>
		/// The null-conditional call plus clearing the field lets Dispose run more than once
		/// without error.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing) {
	            file?.Dispose();
	            file = null;
	        }
		}
    }
}
