/*
 * Declares zip archive extraction and creation, each with a path overload and a Stream overload.
 * Extraction takes an optional searchPattern that is null by default. Creation defaults to
 * CompressionLevel.Optimal, includes the base directory, and uses a null encoding unless one is
 * given.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Cyvator.qdex.Core.Files
{
    public interface IQZipFile
    {
        void ExtractToDirectory(string archivePathOrUri, string outputPath, string searchPattern = null);
        void ExtractToDirectory(Stream archiveStream, string outputPath, string searchPattern = null);
        void CreateFromDirectory(string inputPath, string archivePath, CompressionLevel compressionLevel = CompressionLevel.Optimal, bool includeBaseDirectory = true, Encoding encoding = null);
        void CreateFromDirectory(string inputPath, Stream archiveStream, CompressionLevel compressionLevel = CompressionLevel.Optimal, bool includeBaseDirectory = true, Encoding encoding = null);
    }
}
