/*
 * Extracts zip archives into a folder and builds zip archives from a folder, with file and folder
 * access going through the injected IQDirectory and IQFile. Archives given as a path or URI are
 * opened through IQUriResolver. Each path overload opens a stream, delegates to the stream
 * overload and disposes the stream afterwards. Extraction can filter entries by a wildcard pattern
 * and refuses any entry whose target falls outside the output folder. Contents are copied in 4 KB
 * chunks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace Cyvator.qdex.Core.Files
{
    public class QZipFile : IQZipFile
    {
        private IQDirectory directories;
        private IQFile files;
        private IQUriResolver resolver;

        public QZipFile(IQDirectory directories, IQFile files, IQUriResolver resolver)
        {
            this.directories = directories;
            this.files = files;
            this.resolver = resolver;
        }

        /// <summary>
        /// Escapes the pattern, turns the escaped '?' and '*' back into '.' and '.*', and anchors
        /// both ends. For '*.xml' this gives '^.*\.xml$'. Because '.*' also matches '/', a star can
        /// span folder levels.
        /// </summary>
        private static string WildCardToRegularExpression(string value)
        {
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        private static bool IsWithinDirectory(string directoryPath, string path)
        {
            // The appended separator stops '/out' from accepting '/output/x'. GetFullPath
            // collapses '..' segments before the prefix check, so '/out/../etc' becomes '/etc' and
            // fails.
            var fullDirectory = Path.GetFullPath(directoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullDirectory, StringComparison.Ordinal);
        }

        public void ExtractToDirectory(String archivePathOrUri, String outputPath, String searchPattern = null)
        {
            if (String.IsNullOrWhiteSpace(archivePathOrUri))
            {
                throw new ArgumentNullException("archivePathOrUri");
            }
            if (String.IsNullOrWhiteSpace(outputPath))
            {
                throw new ArgumentNullException("outputPath");
            }

            // The resolved stream is disposed here after extraction, whether or not extraction
            // succeeds.
            using (var archiveStream = this.resolver.GetStream(archivePathOrUri))
            {
                this.ExtractToDirectory(archiveStream, outputPath, searchPattern);
            }
        }

        public void ExtractToDirectory(Stream archiveStream, String outputPath, String searchPattern = null)
        {
            if (archiveStream == null)
            {
                throw new ArgumentNullException("archiveStream");
            }
            if (String.IsNullOrWhiteSpace(outputPath))
            {
                throw new ArgumentNullException("outputPath");
            }

            // A ZipArchive opened without leaveOpen disposes archiveStream when the archive itself
            // is disposed.
            using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Read))
            {
                var outputDirectory = this.directories.CreateDirectory(outputPath);
                Regex searchRegex = null;
                if (searchPattern != null)
                {
                    searchRegex = new Regex(WildCardToRegularExpression(searchPattern));
                }
                
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Names are normalised to forward slashes, so the pattern, the folder-entry
                    // test and the containment check all see one form.
                    var entryFullName = entry.FullName.Replace('\\', '/');
                    if (searchRegex == null || searchRegex.IsMatch(entryFullName))
                    {
                        // This check runs before anything is created or written for the entry. An
                        // entry such as '../x' throws IOException and stops extraction, and
                        // entries handled earlier stay on disk.
                        if (!IsWithinDirectory(outputPath, Path.Combine(outputPath, entryFullName)))
                        {
                            throw new IOException(String.Format(CoreResources.PathAboveRoot_Path, entry.FullName));
                        }
                        var entryDirectory = Path.GetDirectoryName(entryFullName);
                        if (!String.IsNullOrEmpty(entryDirectory))
                        {
                            outputDirectory.CreateSubdirectory(entryDirectory);
                        }
                        // A name ending in '/' is a folder entry, which only needed the
                        // subdirectory created above.
                        if (entryFullName[entryFullName.Length - 1] != '/')
                        {
                            var filePath = Path.Combine(outputPath, entryFullName);
                            // QFileMode.Create replaces any existing file of the same name.
                            using (var destinationStream = this.files.Open(filePath, QFileMode.Create, QFileAccess.Write, QFileShare.None))
                            {
                                var buffer = new byte[4096];
                                using (var entryStream = entry.Open())
                                {
                                    Int32 count;
                                    while ((count = entryStream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        destinationStream.Write(buffer, 0, count);
                                    }
                                    destinationStream.Flush();
                                }
                            }
                        }
                    }
                }
            }
        }

        public void CreateFromDirectory(String inputPath, String archivePath, CompressionLevel compressionLevel = CompressionLevel.Optimal, Boolean includeBaseDirectory = true, Encoding encoding = null)
        {
            if (String.IsNullOrWhiteSpace(archivePath))
            {
                throw new ArgumentNullException("archivePath");
            }

            // CreateNew fails if a file already exists at archivePath. The stream is disposed once
            // the archive has been written.
            using (var archiveStream = this.files.Open(archivePath, QFileMode.CreateNew, QFileAccess.ReadWrite, QFileShare.None))
            {
                this.CreateFromDirectory(inputPath, archiveStream, compressionLevel, includeBaseDirectory, encoding);
            }
        }

        public void CreateFromDirectory(String inputPath, Stream archiveStream, CompressionLevel compressionLevel = CompressionLevel.Optimal, Boolean includeBaseDirectory = true, Encoding encoding = null)
        {
            if (String.IsNullOrWhiteSpace(inputPath))
            {
                throw new ArgumentNullException("inputPath");
            }
            if (archiveStream == null)
            {
                throw new ArgumentNullException("archiveStream");
            }
            // Trailing separators are trimmed so that GetDirectoryName and GetFileName below give
            // the parent folder and the folder's own name.
            inputPath = inputPath.TrimEnd(this.directories.DirectorySeparatorChar);

            var inputDirectory = this.directories.GetDirectoryInfo(inputPath);
            if (inputDirectory.Exists)
            {
                // With leaveOpen set to true, the caller's stream stays open after the archive is
                // finished. A null encoding leaves the choice of entry name encoding to
                // ZipArchive.
                using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, true, encoding))
                {
                    // rootPath counts the leading characters stripped from each full name to form
                    // entry names. For '/data/docs' the parent '/data' gives 6, so entries start
                    // with 'docs'. Without the base directory, 5 more are added, giving 11, and
                    // entries start at the folder's contents.
                    var rootPath = Path.GetDirectoryName(inputDirectory.FullName).Length + 1;
                    var directoryName = Path.GetFileName(inputDirectory.FullName);
                    if (includeBaseDirectory)
                    {
                        archive.CreateEntry(directoryName + this.directories.DirectorySeparatorChar, compressionLevel);
                    }
                    else
                    {
                        rootPath += directoryName.Length + 1;
                    }
                    // Folder entries end with the separator, so empty folders are kept in the
                    // archive.
                    foreach (var subdirectory in inputDirectory.EnumerateDirectories("*", QSearchOption.AllDirectories))
                    {
                        var entryPath = subdirectory.FullName.Substring(rootPath);
                        archive.CreateEntry(entryPath + this.directories.DirectorySeparatorChar, compressionLevel);
                    }
                    foreach (var file in inputDirectory.EnumerateFiles("*", QSearchOption.AllDirectories))
                    {
                        var entryPath = file.FullName.Substring(rootPath);
                        using (var entryStream = archive.CreateEntry(entryPath, compressionLevel).Open())
                        {
                            using (var sourceStream = this.files.OpenRead(file.FullName))
                            {
                                var buffer = new Byte[4096];
                                Int32 count;
                                while ((count = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    entryStream.Write(buffer, 0, count);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A missing input folder throws FileNotFoundException, and nothing is written to
                // the stream.
                throw new FileNotFoundException(String.Format(CoreResources.DirectoryNotFoundException, inputPath), inputPath);
            }
        }
    }
}
