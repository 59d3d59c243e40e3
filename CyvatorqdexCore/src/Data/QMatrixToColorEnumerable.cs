/*
 * Presents each row of a four-column matrix as a QColor. The constructor rejects any other column
 * count. Each GetEnumerator call returns a new enumerator with its own position, so enumerations
 * are independent. Current scales matrix values by 255, casts them to byte, and builds the color
 * through color.rgba.
 */
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Numerics;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Data
{
    public class QMatrixToColorEnumerable : IEnumerable<QColor>
    {
        private matrixf data;
        public QMatrixToColorEnumerable(matrixf data)
        {
            // For example, a three-column matrix throws ArgumentException with a message formatted
            // from expected 4 and actual 3.
            if (data.columnCount != 4)
                throw new ArgumentException(String.Format(CoreResources.InvalidColumnDimension_Expected_Actual, 4, data.columnCount), "data");

            this.data = data;
        }

        public IEnumerator<QColor> GetEnumerator()
        {
            return new MatrixToColorEnumerator(data);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new MatrixToColorEnumerator(data);
        }

        private class MatrixToColorEnumerator : IEnumerator<QColor>
        {
            private int position;
            private matrixf data;


            public MatrixToColorEnumerator(matrixf data)
            {
                this.data = data;
                this.position = 0;
            }

            public void Dispose()
            {

            }

            /// <summary>
            /// Returns true exactly rowCount times, incrementing position each time. An empty
            /// matrix yields no colors.
            /// </summary>
            public bool MoveNext()
            {
                if (position >= this.data.rowCount)
                    return false;

                position++;
                return true;
            }

            /// <summary>
            /// Setting position back to 0 lets the same enumerator run again.
            /// </summary>
            public void Reset()
            {
                position = 0;
            }

            object IEnumerator.Current
            {
                get
                {
                    return Numerics.color.rgba((byte)(255f * this.data.at(position, 1)), (byte)(255f * this.data.at(position, 2)), (byte)(255f * this.data.at(position, 3)), (byte)(255f * this.data.at(position, 4)));
                }
            }

            public QColor Current
            {
                get
                {
                    // Each channel is 255 times the cell value, truncated by the byte cast. For
                    // example, 0.5 gives 127.5, which becomes 127, and 1.0 gives 255.
                    return Numerics.color.rgba((byte)(255f * this.data.at(position, 1)), (byte)(255f * this.data.at(position, 2)), (byte)(255f * this.data.at(position, 3)), (byte)(255f * this.data.at(position, 4)));
                }
            }
        }
    }
}
