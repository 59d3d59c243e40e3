using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a structure that defines a coordinate in a 2D space.
    /// </summary>
    public struct QCoordinate : IEquatable<QCoordinate>
    {
        /// <summary>
        /// The x, y coordinates
        /// </summary>
        public double X, Y;

        /// <summary>
        /// Initializes a new instance of the <see cref="QCoordinate"/> structure.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public QCoordinate(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"({X},{Y})";
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Equality uses exact floating-point comparison, so NaN is never equal to itself and
            // 0.0 equals -0.0.
            return (obj is QCoordinate) ? Equals((QCoordinate)obj) : false;
        }

        /// <inheritdoc />
        public bool Equals(QCoordinate other)
        {
            return this.X == other.X && this.Y == other.Y;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // The XOR hash gives the same value for (a, b) and (b, a), and gives 0 whenever X
            // equals Y.
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        /// <summary>
        /// Implements the operator == for Equals().
        /// </summary>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(QCoordinate point1, QCoordinate point2)
        {
            return point1.Equals(point2);
        }

        /// <summary>
        /// Implements the operator != for Equals().
        /// </summary>
        /// <param name="point1">The point1.</param>
        /// <param name="point2">The point2.</param>
        /// <returns>
        /// The inverse result of the operator ==.
        /// </returns>
        public static bool operator !=(QCoordinate point1, QCoordinate point2)
        {
            return !point1.Equals(point2);
        }

    }
}
