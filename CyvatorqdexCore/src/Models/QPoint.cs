namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// A 2D point of two floats, X then Y. Plots keep their data in arrays of it, which are
    /// handed to the graphics buffers as they are, so the layout is just the two floats.
    /// </summary>
    public struct QPoint
    {
        /// <summary>
        /// The X coordinate.
        /// </summary>
        public float X;

        /// <summary>
        /// The Y coordinate.
        /// </summary>
        public float Y;

        /// <summary>
        /// Creates a point from its coordinates.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        public QPoint(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
