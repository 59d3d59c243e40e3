// Stands in for Android.OS.StatFs of Xamarin's Mono.Android (android.os.StatFs): the space of the file
// system that holds a path, read from the machine's drive.
using System.IO;
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/StatFs", DoNotGenerateAcw = true)]
    public class StatFs : Java.Lang.Object
    {
        /// <summary>
        /// The block size the stand-in counts in.
        /// </summary>
        const long BytesPerBlock = 4096;

        readonly DriveInfo drive;

        public StatFs(string path)
        {
            drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            string root = drive.RootDirectory.FullName;
            foreach (DriveInfo candidate in DriveInfo.GetDrives())
            {
                // The drive mounted deepest on the path's way holds it.
                string mount = candidate.RootDirectory.FullName;
                if (Path.GetFullPath(path).StartsWith(mount, System.StringComparison.Ordinal) && mount.Length > root.Length && candidate.IsReady)
                {
                    drive = candidate;
                    root = mount;
                }
            }
        }

        public long AvailableBytes
        {
            get { return drive.AvailableFreeSpace; }
        }

        public long AvailableBlocksLong
        {
            get { return drive.AvailableFreeSpace / BytesPerBlock; }
        }

        public long BlockSizeLong
        {
            get { return BytesPerBlock; }
        }

        public int AvailableBlocks
        {
            get { return (int)System.Math.Min(AvailableBlocksLong, int.MaxValue); }
        }

        public int BlockSize
        {
            get { return (int)BytesPerBlock; }
        }
    }
}
