/*
 * Resolves the app's working, cache and temporary folders on Android and maps virtual roots such
 * as "/tmp" or "/shared" to real folders, creating them on demand. MapVirtualRoot reads the
 * directory properties, which come from the three Get...Directory overrides.
 */
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Files;

using Unity;

using System;
using System.IO;

namespace Cyvator.qdex.Play.Droid
{
    public class QFileManager : QFileManagerBase
    {
        private const string TEMPORARY_FOLDER = "cache";

        protected override string GetWorkingDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        }

        /// <summary>
        /// Uses the Android context's cache folder; if reading it throws, for example when no
        /// current context is available, it falls back to the temporary directory.
        /// </summary>
        protected override string GetCacheDirectory()
        {
            try
            {
                return QAndroidContext.CurrentContext.CacheDir.AbsolutePath;
            }
            catch (Exception)
            {
                return this.TemporaryDirectory;
            }
        }

        protected override string GetTemporaryDirectory()
        {
           // Takes the parent of the working directory and adds "cache", so a working directory of
           // "/a/b/files" gives "/a/b/cache".
           return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(WorkingDirectory), TEMPORARY_FOLDER);
        }

        [InjectionConstructor]
        public QFileManager() : base()
        { }

        protected override string MapVirtualRoot(string root)
        {
            string path;
            // "/shared" uses the qdex-specific path, while the other three roots use the
            // module-specific path; any other root throws FileNotFoundException.
            switch (root)
            {
                case "/tmp":
                    path = AddModuleSpecificPath(this.TemporaryDirectory);
                    break;
                case "/documents":
                    path = AddModuleSpecificPath(this.WorkingDirectory);
                    break;
                case "/cache":
                    path = AddModuleSpecificPath(this.CacheDirectory);
                    break;
                case "/shared":
                    path = AddQdexSpecificPath(this.WorkingDirectory);
                    break;
                default:
                    throw new FileNotFoundException(string.Format(CoreResources.InvalidPath_Path, root), root);
            }

            // Ensures the mapped folder exists before it is returned; an existing folder is left
            // as it is.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
