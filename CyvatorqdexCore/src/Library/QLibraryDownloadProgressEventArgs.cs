/*
 * Reports download progress as a current value against a maximum, both fixed at construction and
 * not range-checked.
 */
namespace Cyvator.qdex.Core.Library
{
    public class QLibraryDownloadProgressEventArgs
    {
        public int CurrentValue { get; private set; }
        public int MaximumValue { get; private set; }

        public QLibraryDownloadProgressEventArgs(int currentValue, int maximumValue)
        {
            this.CurrentValue = currentValue;
            this.MaximumValue = maximumValue;
        }
    }
}
