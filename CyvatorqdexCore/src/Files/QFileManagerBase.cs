/*
 * Turns slash-separated virtual paths into platform file paths. A concrete subclass supplies the
 * working, cache and temporary directories and maps each virtual root to a real folder.
 * GetFullVirtualPath normalises the path. GetFullPath splits off the first segment as the root,
 * asks MapVirtualRoot for the real folder and appends the rest. The IQDirectory resolved from the
 * container supplies the separator used when building real paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Unity;

namespace Cyvator.qdex.Core.Files
{
    public abstract class QFileManagerBase : IQFileManager
    {
        private IQDirectory directory;
        private string workingDirectory;
        private string cacheDirectory;
        private string temporaryDirectory;

        protected abstract String GetWorkingDirectory();
        protected abstract String GetCacheDirectory();
        protected abstract String GetTemporaryDirectory();
        protected abstract String MapVirtualRoot(String root);

        /// <summary>
        /// QContext.Container must already resolve IQDirectory when a subclass is constructed.
        /// </summary>
        public QFileManagerBase()
        {
            this.directory = QContext.Container.Resolve<IQDirectory>();
        }

        public String WorkingDirectory
        {
            get
            {
                // A null result is not cached, so the subclass method runs again on the next read.
                if (this.workingDirectory == null)
                {
                    this.workingDirectory = this.GetWorkingDirectory();
                }
                return this.workingDirectory;
            }
        }

        public String CacheDirectory
        {
            get
            {
                if (this.cacheDirectory == null)
                {
                    this.cacheDirectory = this.GetCacheDirectory();
                }
                return this.cacheDirectory;
            }
        }

        public String TemporaryDirectory
        {
            get
            {
                if (this.temporaryDirectory == null)
                {
                    this.temporaryDirectory = this.GetTemporaryDirectory();
                }
                return this.temporaryDirectory;
            }
        }

        /// <summary>
        /// Any part holding an invalid file name character throws, '.' parts are dropped, and '..'
        /// removes itself and the part before it. For example 'a/./b/../c' leaves parts a and c,
        /// giving '/documents/a/c'. A leading slash, as in '/x/y', leaves the first part empty, so
        /// no '/documents' prefix is added and the result is '/x/y'.
        /// </summary>
        public String GetFullVirtualPath(String path)
        {
            var parts = new List<String>(path.Split('/', '\\'));
            var invalidFileNameChars = Path.GetInvalidFileNameChars();
            for (var i = 0; i < parts.Count; )
            {
                var part = parts[i];
                if (part.IndexOfAny(invalidFileNameChars) >= 0)
                {
                    throw new FileNotFoundException(String.Format(CoreResources.InvalidPath_Path, path), path);
                }
                if (part == ".")
                {
                    parts.RemoveAt(i);
                }
                else if (part == "..")
                {
                    // A '..' with nothing before it would climb above the root.
                    if (i == 0)
                    {
                        throw new FileNotFoundException(String.Format(CoreResources.PathAboveRoot_Path, path), path);
                    }
                    parts.RemoveRange(i - 1, 2);
                    // After two items are removed the next part sits at i - 1, so the index steps
                    // back instead of advancing.
                    i--;
                }
                else if (String.IsNullOrEmpty(part) && (i > 0) && (i < parts.Count - 1))
                {
                    parts.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            var builder = new StringBuilder();
            for (var i = 0; i < parts.Count; i++)
            {
                var part = parts[i];
                if (i == 0)
                {
                    if (!String.IsNullOrEmpty(part))
                    {
                        builder.Append("/documents/");
                        builder.Append(part);
                    }
                }
                else
                {
                    builder.Append('/');
                    builder.Append(part);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// isRoot is true when the normalised path has a single segment, such as '/x', and the
        /// result is then the mapped root with trailing separators trimmed. For '/documents/a/c',
        /// the root '/documents' is mapped and 'a/c' is appended with the platform separator.
        /// </summary>
        public String GetFullPath(String virtualPath, out bool isRoot)
        {
            var fullVirtualPath = this.GetFullVirtualPath(virtualPath);
            String virtualRoot;
            var index = fullVirtualPath.IndexOf('/', 1);
            if (index == -1)
            {
                virtualRoot = fullVirtualPath;
                isRoot = true;
            }
            else
            {
                virtualRoot = fullVirtualPath.Substring(0, index);
                isRoot = false;
            }
            var root = this.MapVirtualRoot(virtualRoot);
            String path;
            if (index == -1)
            {
                path = root.TrimEnd('/', '\\');
            }
            else
            {
                path = Path.Combine(root, fullVirtualPath.Substring(index + 1).Replace('/', this.directory.DirectorySeparatorChar));
            }
            return path;
        }

        protected String AddModuleSpecificPath(String path)
        {
            String finalPath;
            // With a document open, its model ID becomes a subfolder of the path; otherwise the
            // path is returned unchanged.
            var currentDocument = QContext.CurrentDocument;
            if (currentDocument != null)
            {
                finalPath = Path.Combine(path, currentDocument.Model.ID.ToString());
            }
            else
            {
                finalPath = path;
            }
            return finalPath;
        }

        protected String AddQdexSpecificPath(String path)
        {
            return Path.Combine(path, "qdx1c99f-ebe7-4280-8179-99664bfa8d54");
        }
    }
}
