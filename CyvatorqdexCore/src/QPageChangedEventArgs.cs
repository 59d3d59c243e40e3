/*
 * Carries the previous page number, new page number and page count of a page change; setters are
 * protected, and no range is checked.
 */
namespace Cyvator.qdex.Core
{
    public class QPageChangedEventArgs
    {
        public int PreviousPageNumber { get; protected set; }
        public int NewPageNumber { get; protected set; }
        public int TotalPages { get; protected set; }

        public QPageChangedEventArgs(int previousPageNumber, int newPageNumber, int totalPages)
        {
            PreviousPageNumber = previousPageNumber;
            NewPageNumber = newPageNumber;
            TotalPages = totalPages;
        }
    }
}
