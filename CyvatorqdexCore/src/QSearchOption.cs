/*
 * Lists whether a search covers only the top directory or all directories.
 */
namespace Cyvator.qdex.Core
{
    public enum QSearchOption
    {
        TopDirectoryOnly,
        AllDirectories
    }
}
