using System;
using System.Linq;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Data value converter template. Used for converting base data types to/from their byte array representation as a byte array
    /// of arbitrary endianness.
    /// </summary>
    /// <typeparam name="T">Data type to be converted</typeparam>
    internal class QConverter
    {
        /// <summary>
        /// Size is the byte width of one value; the array overload writes exactly Size bytes per
        /// element, e.g. 3 doubles give 24 bytes.
        /// </summary>
        internal abstract class Converter<T>
            where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            protected delegate byte[] ByteArrayOperation(byte[] Input);
            /// <summary>
            /// Reverses the whole array passed in, not a single value's slice.
            /// </summary>
            protected ByteArrayOperation SwapEndianness = (byte[] x) => x.Reverse().ToArray();

            byte[] convertedArray;
            byte[] byteArray;

            abstract public int Size { get; }

            /// <summary>
            /// Converts an array of bytes to a base data type
            /// </summary>
            /// <param name="Bytes">Array of bytes to be converted</param>
            /// <param name="Offset">Start index offset for converted elements in byte array</param>
            /// <param name="Swap">Indicates if byte array should be treated as big endian</param>
            /// <returns>Converted base data type</returns>
            abstract public T ConvertFromBytes(byte[] Bytes, int Offset, bool Swap);

            /// <summary>
            /// Converts a base data type to a byte array
            /// </summary>
            /// <param name="Value">Base data type to be converted</param>
            /// <param name="Swap">Indicates if byte array should be big endian</param>
            /// <returns>Converted byte array</returns>
            abstract public byte[] ConvertToBytes(T Value, bool Swap);

            /// <summary>
            /// Converts an array of base data type to a byte array
            /// </summary>
            /// <param name="Buffer">Values to be converted</param>
            /// <param name="Swap">Indicates if byte array should be big endian</param>
            /// <returns>Converted byte array</returns>
            public byte[] ConvertToBytes(T[] Buffer, bool Swap)
            {
                // The result array is reused while the input length stays the same, so a later
                // call with equal length overwrites a previously returned array.
                if (convertedArray == null || convertedArray.Length != Buffer.Length * Size)
                {
                    convertedArray = new byte[Buffer.Length * Size];
                }

                int baseOffset = 0;
                foreach (T value in Buffer)
                {
                    byteArray = ConvertToBytes(value, Swap);
                    // Copies this value's bytes to position baseOffset; for Size 4, the third
                    // value fills bytes 8 to 11.
                    for (int code = 0; code < Size; code++)
                    {
                        convertedArray[baseOffset + code] = byteArray[code];
                    }
                    baseOffset += Size;
                }

                return convertedArray;
            }
        }

        /// <summary>
        /// Converts SByte values to/from bytes
        /// </summary>
        internal sealed class SByteConverter : Converter<SByte>
        {
            public override int Size { get { return 1; } }

            public override SByte ConvertFromBytes(byte[] Bytes, int Offset, bool Swap)
            {
                // Reads the byte at Offset; Swap is not used.
                return (sbyte)Bytes[Offset];
            }

            public override byte[] ConvertToBytes(sbyte Value, bool Swap)
            {
                return new byte[1] { (byte)Value };
            }
        }

        /// <summary>
        /// Converts Int16 values to/from bytes
        /// </summary>
        internal sealed class ShortConverter : Converter<Int16>
        {
            public override int Size { get { return 2; } }

            public override Int16 ConvertFromBytes(byte[] Bytes, int Offset, bool Swap)
            {
                // With Swap, this value's bytes are reversed before reading.
                if (Swap)
                {
                    Bytes = SwapEndianness(Bytes.Skip(Offset).Take(Size).ToArray());
                    Offset = 0;
                }
                return BitConverter.ToInt16(Bytes, Offset);
            }

            public override byte[] ConvertToBytes(Int16 Value, bool Swap)
            {
                // With Swap, the result is big endian.
                if (Swap)
                {
                    return SwapEndianness(BitConverter.GetBytes(Value));
                }
                return BitConverter.GetBytes(Value);
            }
        }

        /// <summary>
        /// Converts Int32 values to/from bytes
        /// </summary>
        internal sealed class IntConverter : Converter<Int32>
        {
            public override int Size { get { return 4; } }

            public override Int32 ConvertFromBytes(byte[] Bytes, int Offset, bool Swap)
            {
                if (Swap)
                {
                    // Only the Size bytes starting at Offset are reversed, then read from index 0.
                    Bytes = SwapEndianness(Bytes.Skip(Offset).Take(Size).ToArray());
                    Offset = 0;
                }
                return BitConverter.ToInt32(Bytes, Offset);
            }

            public override byte[] ConvertToBytes(Int32 Value, bool Swap)
            {
                if (Swap)
                {
                    return SwapEndianness(BitConverter.GetBytes(Value));
                } else
                {
                    return BitConverter.GetBytes(Value);
                }
            }
        }

        /// <summary>
        /// Converts Int64 values to/from bytes
        /// </summary>
        internal sealed class LongConverter : Converter<Int64>
        {
            public override int Size { get { return 8; } }

            public override Int64 ConvertFromBytes(byte[] Bytes, int Offset, bool Swap)
            {
                if (Swap)
                {
                    Bytes = SwapEndianness(Bytes.Skip(Offset).Take(Size).ToArray());
                    Offset = 0;
                }
                return BitConverter.ToInt64(Bytes, Offset);
            }

            public override byte[] ConvertToBytes(Int64 Value, bool Swap)
            {
                if (Swap)
                {
                    return SwapEndianness(BitConverter.GetBytes(Value));
                } else
                {
                    return BitConverter.GetBytes(Value);
                }
            }
        }

        /// <summary>
        /// Converts Single values to/from bytes
        /// </summary>
        internal sealed class FloatConverter : Converter<Single>
        {
            public override int Size { get { return 4; } }

            public override Single ConvertFromBytes(byte[] Bytes, int Offset, bool Swap)
            {
                if (Swap)
                {
                    Bytes = SwapEndianness(Bytes.Skip(Offset).Take(Size).ToArray());
                    Offset = 0;
                }
                return BitConverter.ToSingle(Bytes, Offset);
            }

            public override byte[] ConvertToBytes(Single Value, bool Swap)
            {
                if (Swap)
                {
                    return SwapEndianness(BitConverter.GetBytes(Value));
                } else
                {
                    return BitConverter.GetBytes(Value);
                }
            }
        }

        /// <summary>
        /// Converts Double values to/from bytes
        /// </summary>
        internal sealed class DoubleConverter : Converter<Double>
        {
            public override int Size { get { return 8; } }

            public override Double ConvertFromBytes(byte[] Bytes, int Offset, bool Swap)
            {
                if (Swap)
                {
                    Bytes = SwapEndianness(Bytes.Skip(Offset).Take(Size).ToArray());
                    Offset = 0;
                }
                return BitConverter.ToDouble(Bytes, Offset);
            }

            public override byte[] ConvertToBytes(Double Value, bool Swap)
            {
                if (Swap)
                {
                    return SwapEndianness(BitConverter.GetBytes(Value));
                } else
                {
                    return BitConverter.GetBytes(Value);
                }
            }
        }
    }
}
