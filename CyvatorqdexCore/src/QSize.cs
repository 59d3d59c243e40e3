namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Represents an object's size, for example a visual objects. Each
    /// property is expressed as a value type.
    /// </summary>
    public struct QSize<T>
    {
        /// <summary>
        /// Gets or sets the Width of this Size structure.
        /// </summary>
        public T Width;

        /// <summary>
        /// Gets or sets the Height of this Size structure.
        /// </summary>
        public T Height;

        /// <summary>
        /// Creates a new QSize structure using the dimeensions provided.
        /// </summary>
        /// <param name="width">The width of the size structure.</param>
        /// <param name="height">The height of the size structure.</param>
        public QSize(T width, T height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Converts this size structure to a string.
        /// </summary>
        /// <returns>A string containing this size structure's width and height.</returns>
        public override string ToString()
        {
            // Values are formatted with the current culture, for example "Width:1.5 Height:2".
            return string.Format("Width:{0} Height:{1}", Width, Height);
        }
    }
}
