namespace Cyvator.qdex.Core.Common.Types
{
    /// <summary>
    /// Specifies the start location and length of the actionable text.
    /// </summary>
    public struct QCalloutTextRange
    {
        /// <summary>Start location the of actionable text.</summary>
        public int Start;
        /// <summary>Number of characters in the actionable text.</summary>
        public int Length;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="start">Start location the of actionable text.</param>
        /// <param name="length">Length of characters in the actionable text.</param>
        public QCalloutTextRange(int start, int length)
        {
            // No range checks; negative values are stored as given.
            Start = start; Length = length;
        }

        /// <summary>Flag to indicate actionable text isn't set.</summary>
        public bool IsEmpty { get { return Start == 0 && Length == 0; } }
        /// <summary>Index after the last character in the actionable text.</summary>
        public int End { get { return Start + Length; } }
    }
}
