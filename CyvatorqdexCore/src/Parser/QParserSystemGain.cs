/*
 * Wraps the gain block for the parser. Value accepts a scalar, vector or matrix, and returns a
 * vector or matrix depending on the block's Mode. OutputAt and OutputsAt take one-based port and
 * signal numbers and convert them to the zero-based indices the base uses.
 */
using Cyvator.qdex.Core.Models;
using System;
using Cyvator.qdex.Core.Utilities;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemGain : QModelSystemGain
    {
        public QParserSystemGain(QModelSolver parent, vector value) : base(parent, value.ToArray()) { }

        /// <summary>
        /// The matrix form passes its array to a separate base constructor.
        /// </summary>
        public QParserSystemGain(QModelSolver parent, matrix value) : base(parent, value.ToArray()) { }
        
        public new object Value
        {
            get 
            { 
                // Elements mode reports the element array as a vector, and Matrix mode reports
                // MatrixValue as a matrix. Any other mode falls back to the vector form.
                switch(Mode)
                {
                    case QGainMode.Elements:
                        return new vector(base.Value);
                    case QGainMode.Matrix:
                        return new matrix(MatrixValue);
                }
                return new vector(base.Value);
            }
            set
            {
                // A scalar is stored as a one-element array, so 2.5 becomes {2.5}. A matrix goes
                // to MatrixValue instead of the element array, and other types raise a QException
                // naming the type.
                if(value is double)
                {
                    base.Value = new double[] { (double)value };
                }
                else if(value is vector)
                {
                    base.Value = ((vector)value).ToArray();
                }
                else if(value is matrix)
                {
                    MatrixValue = ((matrix)value).ToArray();
                }
                else
                {
                    throw new QException(this, string.Format(CoreResources.InvalidPropertyType_Name_Type, nameof(Value), value.GetType().Name));
                }
            }
        }

        /// <summary>
        /// Only port and signal below 1 are rejected here; both are then reduced by one, so
        /// OutputAt(1, 2) reads base port 0, signal 1.
        /// </summary>
        public double OutputAt(int port, int signal)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            if (signal < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(signal));
            }
            return base.OutputAt(port - 1, signal - 1);
        }

        public vector OutputsAt(int port)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            return new vector(base.OutputsAt(port - 1));
        }
    }
}
