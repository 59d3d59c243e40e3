using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Represents the basic signal data type to be used throughout the library.
    /// </summary>
    public class QSignal
    {
        /// <summary>
        /// The value.
        /// </summary>
        protected double val;

        /// <summary>
        /// Initializes a new instance of the <see cref="QSignal"/> class.
        /// </summary>
        public QSignal()
        {
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public virtual double Value
        {
            get { return val; }
            set { val = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QSignal"/> class.
        /// </summary>
        /// <param name="v">The value of the signal.</param>
        public QSignal(double v)
        {
            val = v;
        }

        /// <summary>
        /// Convert a matrix of doubles to a matrix of q-signals, preserving dimensions with default values.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <returns></returns>
        public static QSignal[,] FromMatrix(double[,] matrix)
        {
            if (matrix == null)
            {
                // A null matrix gives null rather than an empty array.
                return null;
            }

            // Every element gets its own new signal object, so no two cells share a value.
            var result = new QSignal[matrix.GetLength(0), matrix.GetLength(1)];

            for (int i = 0; i < matrix.GetLength(0); ++i)
            {
                for (int j = 0; j < matrix.GetLength(1); ++j)
                {
                    result[i, j] = new QSignal(matrix[i, j]);
                }
            }

            return result;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return val.ToString();
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public string ToString(string format)
        {
            return val.ToString(format);
        }
    }
}
