// Stands in for Java.IO.File of Xamarin's Mono.Android (java.io.File): a path on the device's file system,
// here the machine's.
using System.IO;
using Android.Runtime;

namespace Java.IO
{
    [Register("java/io/File", DoNotGenerateAcw = true)]
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        internal string Path { get; }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(Path); }
        }

        /// <summary>
        /// Lets everyone read the file (or only the owner); false when the file is missing or its
        /// permissions cannot be changed.
        /// </summary>
        public bool SetReadable(bool readable)
        {
            if (!System.IO.File.Exists(Path) && !Directory.Exists(Path))
            {
                return false;
            }
            if (System.OperatingSystem.IsWindows())
            {
                return readable;
            }
            try
            {
                UnixFileMode mode = System.IO.File.GetUnixFileMode(Path);
                UnixFileMode others = UnixFileMode.GroupRead | UnixFileMode.OtherRead;
                mode = readable ? mode | UnixFileMode.UserRead | others : mode & ~others;
                System.IO.File.SetUnixFileMode(Path, mode);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
