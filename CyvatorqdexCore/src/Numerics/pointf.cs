/*
 * Holds a 2D point as X and Y floats stored in a QPoint, which can be built from tabular data, a
 * two-element vectorf, two floats or an existing QPoint. Equality and hashing both use the stored
 * QPoint, and the + and - operators build new points component by component.
 */
using Cyvator.qdex.Core.Models;
using System;

namespace Cyvator.qdex.Core.Numerics
{
    /// <summary>
    /// Represents a 2D point. 
    /// </summary>
    public class pointf
    {
        private QPoint value;

        public pointf(IQTabularData data)
        {
            // Each value is narrowed from double to float by matrixf.convertToFloat, and anything
            // other than exactly two elements is rejected, so data holding 3, 4, 5 throws
            // ArgumentException.
            var d = vector.netDense<float>(data, matrixf.convertToFloat);
            if (d.Count != 2)
                throw new ArgumentException(string.Format(CoreResources.InvalidVectorLength_Expected_Actual, 2, d.Count));
            this.value.X = d.At(0);
            this.value.Y = d.At(1);
        }

        public pointf(vectorf value)
        {
            if (value.count != 2)
                throw new ArgumentException(string.Format(CoreResources.InvalidVectorLength_Expected_Actual, 2, value.count));
            // vectorf.at is one-based, so at(1) supplies X and at(2) supplies Y.
            this.value.X = value.at(1);
            this.value.Y = value.at(2);
        }

        public pointf(float x, float y)
        {
            this.value.X = x;
            this.value.Y = y;
        }

        public pointf(QPoint pt)
        {
            this.value = pt;
        }

        public pointf() { }

        public float X
        {
            get { return this.value.X; }
            set { this.value.X = value; }
        }

        public float Y
        {
            get { return this.value.Y; }
            set { this.value.Y = value; }
        }

        public static implicit operator QPoint(pointf point)
        {
            return point.value;
        }

        public static bool operator ==(pointf lhs, pointf rhs)
        {
            // Two null references count as equal here, but a single null operand makes the result
            // false.
            if (object.ReferenceEquals(lhs, rhs)) return true;
            if (((object)lhs == null) || ((object)rhs == null)) return false;
            return lhs.value.Equals(rhs.value);
        }

        public static bool operator !=(pointf lhs, pointf rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Any non-pointf object is unequal, and a pointf defers to ==.
            if (!(obj is pointf))
                return false;
            return this == obj as pointf;
        }

        public override int GetHashCode()
        {
            // The hash is taken from the stored QPoint, matching the coordinate-based ==.
            return this.value.GetHashCode();
        }

        /// <summary>
        /// Operands stay unchanged, so (1, 2) + (3, 5) returns a new point (4, 7).
        /// </summary>
        public static pointf operator +(pointf lhs, pointf rhs)
        {
            return new pointf(lhs.value.X + rhs.value.X, lhs.value.Y + rhs.value.Y);
        }

        public static pointf operator -(pointf lhs, pointf rhs)
        {
            return new pointf(lhs.value.X - rhs.value.X, lhs.value.Y - rhs.value.Y);
        }

        public override string ToString()
        {
            return $"({this.value.X}, {this.value.Y})";
        }
    }
}
