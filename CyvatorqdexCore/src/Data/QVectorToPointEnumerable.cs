/*
 * Pairs two equal-length vectors element by element into QPoint values; the point buffers'
 * Add(vectorf, vectorf) feed this into their bulk Add. Each GetEnumerator call returns a new
 * enumerator with its own position.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Data
{
    internal class QVectorToPointEnumerable : IEnumerable<QPoint>
    {
        vectorf x;
        vectorf y;
        public QVectorToPointEnumerable(vectorf x, vectorf y)
        {
            // Rejects mismatched lengths up front. For example, x with 5 entries and y with 4
            // throws, naming "y" as the parameter.
            if (x.count != y.count)
                throw new ArgumentException(String.Format(CoreResources.InvalidVectorLength_Expected_Actual, x.count, y.count), "y");

            this.x = x;
            this.y = y;
        }

        public IEnumerator<QPoint> GetEnumerator()
        {
            return new VectorToPointEnumerator(x, y);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new VectorToPointEnumerator(x, y);
        }

        private class VectorToPointEnumerator : IEnumerator<QPoint>
        {
            private int position;
            private vectorf x;
            private vectorf y;

            public VectorToPointEnumerator(vectorf x, vectorf y)
            {
                this.x = x;
                this.y = y;
                // Reset starts the position at 0.
                Reset();
            }

            public void Dispose()
            {

            }

            /// <summary>
            /// Returns true x.count times. The constructor check guarantees y has the same count.
            /// </summary>
            public bool MoveNext()
            {
                if (position >= this.x.count)
                    return false;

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
                    return new QPoint(this.x.at(position), this.y.at(position));
                }
            }

            public QPoint Current
            {
                get
                {
                    // Builds a new QPoint on every access from the x and y values at the current
                    // position.
                    return new QPoint(this.x.at(position), this.y.at(position));
                }
            }
        }
    }
}
