/*
 * Turns the rows of a matrixf into QPoint values, so a matrix can be added as a sequence of
 * points, as QCircularBufferPoint.Add(matrixf) does. The constructor checks the shape once, and
 * each GetEnumerator call returns a new enumerator with its own position, so separate enumerations
 * do not affect each other.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Data
{
    /// <summary>
    /// Enumerates the rows of a two-column matrix as points.
    /// </summary>
    public class QMatrixToPointEnumerable : IEnumerable<QPoint>
    {
        private matrixf data;
        public QMatrixToPointEnumerable(matrixf data)
        {
            // The shape is checked at construction, so a 10 by 3 matrix throws here, with expected
            // 2 and actual 3, before any point is added.
            if (data.columnCount != 2)
                throw new ArgumentException(String.Format(CoreResources.InvalidColumnDimension_Expected_Actual, 2, data.columnCount), "data");

            this.data = data;
        }

        public IEnumerator<QPoint> GetEnumerator()
        {
            return new MatrixToPointEnumerator(data);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new MatrixToPointEnumerator(data);
        }

        private class MatrixToPointEnumerator : IEnumerator<QPoint>
        {
            /// <summary>
            /// Position is 0 before the first MoveNext and after Reset.
            /// </summary>
            private int position;
            private matrixf data;


            public MatrixToPointEnumerator(matrixf data)
            {
                this.data = data;
                this.position = 0;
            }

            public void Dispose()
            {

            }

            public bool MoveNext()
            {
                // After MoveNext, position is one-based, and Current reads columns 1 and 2 of that
                // row.
                if (position >= this.data.rowCount)
                    return false;

                // For a three-row matrix, calls return true with position 1, 2 and 3, then false,
                // leaving position at 3.
                position++;
                return true;
            }

            public void Reset()
            {
                position = 0;
            }

            object IEnumerator.Current
            {
                get
                {
                    return new QPoint(this.data.at(position, 1), this.data.at(position, 2));
                }
            }

            /// <summary>
            /// Builds a new point from the matrix on every read, so it matches the non-generic
            /// Current.
            /// </summary>
            public QPoint Current
            {
                get
                {
                    return new QPoint(this.data.at(position, 1), this.data.at(position, 2));
                }
            }
        }
    }
}
