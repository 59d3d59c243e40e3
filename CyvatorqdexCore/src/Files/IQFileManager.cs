/*
 * Supplies the working, cache and temporary directories and converts between virtual and full
 * paths. GetFullPath also returns an isRoot flag as an out parameter.
 */
namespace Cyvator.qdex.Core.Files
{
    public interface IQFileManager
    {
        string WorkingDirectory { get; }
        string CacheDirectory { get; }
        string TemporaryDirectory { get; }

        string GetFullVirtualPath(string path);

        string GetFullPath(string virtualPath, out bool isRoot);
    }
}
