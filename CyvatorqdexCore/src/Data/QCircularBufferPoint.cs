/*
 * Holds QPoint values in the base circular buffer and adds adapters for float pairs, pointf,
 * vectors and matrices. Points stored through the EnqueueUnlocked override have both coordinates
 * passed through Bounded with the float range first.
 */
using MathNet.Numerics.LinearAlgebra;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using System;

namespace Cyvator.qdex.Core.Data
{
    public class QCircularBufferPoint : QCircularBuffer<QPoint>
    {
        protected override void EnqueueUnlocked(QPoint data)
        {
            data.X = data.X.Bounded(float.MinValue, float.MaxValue);
            data.Y = data.Y.Bounded(float.MinValue, float.MaxValue);
            base.EnqueueUnlocked(data);
        }

        public QCircularBufferPoint(int capacity = 5000)
            : base(capacity)
        {
        }

        /// <summary>
        /// The index is 1-based: index 1 maps to GetValue(0) and index Count maps to GetValue(Count
        /// - 1). Passing 0 or Count + 1 throws.
        /// </summary>
        public new QPoint this[int index]
        {
            get
            {
                if (index <= 0 || index > Count)
                    throw new ArgumentOutOfRangeException("index");

                return GetValue(index - 1);
            }
        }

        /// <summary>
        /// Builds one row per point, with X in column 0 and Y in column 1. An empty buffer gives a
        /// 0×2 matrix.
        /// </summary>
        public matrixf ToMatrix()
        {
            // Takes one snapshot first and uses its length for the matrix size and the loop
            // bound.
            var array = ToArray();
            var matrix = Matrix<float>.Build.Dense(array.Length, 2);
            for (var i = 0; i < array.Length; i++)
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

        public void AddSilently(float x, float y)
        {
            base.AddSilently(new QPoint(x, y));
        }

        public void AddSilently(pointf pt)
        {
            base.AddSilently((QPoint)pt);
        }

        public pointf Remove()
        {
            return new pointf(Dequeue());
        }

        public pointf RemoveSilently()
        {
            return new pointf(DequeueSilently());
        }

        /// <summary>
        /// If the two vectors differ in length, the adapter's constructor throws before anything is
        /// added.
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
    }
}
