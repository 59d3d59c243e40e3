namespace Cyvator.qdex.Core.Common.Types
{
    /// <summary>
    /// Holds the dimensions of a rectangular target that the callout will point to.
    /// </summary>
    public struct QCalloutTarget
    {
        /// <summary>The left X-coordinate.</summary>
        public double X;
        /// <summary>The top Y-coordinate.</summary>
        public double Y;
        /// <summary>Width offset from <see cref="X"/>.</summary>
        public double Width;
        /// <summary>Height offset from <see cref="Y"/></summary>
        public double Height;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="x">Left X-coordinate.</param>
        /// <param name="y">Top Y-coordinate.</param>
        /// <param name="width">Width offset from X.</param>
        /// <param name="height">Height offset from Y.</param>
        public QCalloutTarget(double x, double y, double width, double height)
        {
            // Width and Height are not checked; negative values make EndX fall left of X.
            X = x; Y = y; Width = width; Height = height;
        }

        /// <summary>Flag to indicate the target hasn't been set.</summary>
        public bool IsZero { get { return X == 0 && Y == 0 && Width == 0 && Height == 0; } }
        /// <summary>Center X-coordinate of the target.</summary>
        public double MiddleX { get { return (X + EndX) / 2; } }
        /// <summary>Center Y-coordinate of the target.</summary>
        public double MiddleY { get { return (Y + EndY) / 2; } }
        /// <summary>End X-coordinate (right) of the target.</summary>
        public double EndX { get { return Width + X; } }
        /// <summary>End Y-coordinate (bottom) of the target.</summary>
        public double EndY { get { return Height + Y; } }
    }
}
