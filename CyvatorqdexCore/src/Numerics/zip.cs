using Cyvator.qdex.Core.Files;
using System.IO.Compression;
using Unity;

namespace Cyvator.qdex.Core.Numerics
{
	/// <summary>
	/// Provides archive creation and extraction.
	/// </summary>
	public static class zip
	{
		/// <summary>
		/// Creates an archive from the given directory.
		/// </summary>
		/// 
		/// <param name="inputPath">The directory to compress.</param>
		/// <param name="archivePath">The archive to create.</param>
		/// <param name="includeBaseDirectory">True to include the base directory in the archive.</param>
		/// 
		public static void create( string inputPath, string archivePath, bool includeBaseDirectory = true )
		{
			// Paths are resolved through the file manager first so relative paths map the same way
			// as elsewhere; the isUri result is not used.
			var fileManager = QContext.Container.Resolve< IQFileManager >();
			bool isUri;
			string fullInputPath = fileManager.GetFullPath( inputPath, out isUri );
			string fullArchivePath = fileManager.GetFullPath( archivePath, out isUri );
			// Compression is always Optimal; the trailing null leaves the entry-name encoding to
			// the zip implementation's default.
			QContext.Container.Resolve< IQZipFile >().CreateFromDirectory( fullInputPath, fullArchivePath, CompressionLevel.Optimal, includeBaseDirectory, null );
		}

		/// <summary>
		/// Extracts the given archive into a directory.
		/// </summary>
		/// 
		/// <param name="archivePathOrUri">The archive to extract.</param>
		/// <param name="outputPath">The target directory.</param>
		/// 
		public static void extract( string archivePathOrUri, string outputPath )
		{
			var fileManager = QContext.Container.Resolve< IQFileManager >();
			bool isUri;
			string fullArchivePath = fileManager.GetFullPath( archivePathOrUri, out isUri );
			string fullOutputPath = fileManager.GetFullPath( outputPath, out isUri );
			// Both paths are resolved the same way before extraction.
			QContext.Container.Resolve< IQZipFile >().ExtractToDirectory( fullArchivePath, fullOutputPath, null );
		}
	}
}
