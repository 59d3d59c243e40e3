/*
 * Fixed-capacity QDataBuffer of QPoint that adds a 1-based indexer, matrix export and point
 * adapters. Every Add here goes through QDataBuffer.Add, which throws QDataBufferFullException
 * once Count would exceed Capacity and otherwise fires one Modified event.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System;

namespace Cyvator.qdex.Core.Data
{
    public class QDataBufferPoint : QDataBuffer<QPoint>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBufferPoint"/> class.
        /// </summary>
        /// <param name="capacity">Capacity of the buffer.</param>
        public QDataBufferPoint(int capacity = DefaultCapacity)
            : base(capacity)
        {
        }

        #region Infrastructure

        public new QPoint this[int index]
        {
            get
            {
                lock (sync)
                {
                    // With Count = 3, indices 1 to 3 return array[0] to array[2]. Indices 0 and 4
                    // throw.
                    if (index <= 0 || index > Count)
                        throw new ArgumentOutOfRangeException("index");

                    return array[index - 1];
                }
            }
        }

        public matrixf ToMatrix()
        {
            // Produces a Count×2 matrix, with X in column 0 and Y in column 1. This method does
            // not take the sync lock.
            var matrix = Matrix<float>.Build.Dense(Count, 2);
            for (var i = 0; i < Count; i++)
            {
                matrix.At(i, 0, array[i].X);
                matrix.At(i, 1, array[i].Y);
            }

            return new matrixf(matrix);
        }

        public void Add(float x, float y)
        {
            base.Add(new QPoint(x, y));
        }

        public void Add(pointf pt)
        {
            base.Add((QPoint)pt);
        }

        /// <summary>
        /// Vectors of unequal length throw in the adapter's constructor. Otherwise all points are
        /// added under one lock. If capacity runs out partway, the points added before that stay in
        /// the buffer.
        /// </summary>
        public void Add(vectorf x, vectorf y)
        {
            var data = new QVectorToPointEnumerable(x, y);
            Add(data);
        }

        public void Add(matrixf data)
        {
            QMatrixToPointEnumerable enumerable = new QMatrixToPointEnumerable(data);
            Add(enumerable);
        }

        #endregion

    }
}
