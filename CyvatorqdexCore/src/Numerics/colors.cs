using System;
using System.Linq;
using System.Collections.Generic;

using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Numerics
{
    /// <summary>
    /// Sequence of colours that can be processed. 
    /// </summary>
    public class colors : IEnumerable<QColor>
    {
        private List<QColor> value;

        /// <summary>
        /// Construct a sequence from a tabular data source.
        /// </summary>
        /// <param name="data">Data source.</param>
        public colors(IQTabularData data)
        {
            // data.Length only sizes the initial capacity; the count comes from how many entries
            // the enumerator yields.
            value = new List<QColor>(data.Length);
            System.Collections.IDictionaryEnumerator enumerator = data.GetEnumerator();
            // The enumerator is reset so that the copy starts at the first entry.
            enumerator.Reset();
            while (enumerator.MoveNext()) value.Add((QColor)enumerator.Value);
        }
        /// <summary>
        /// Construct a sequence from a function and casting the value to a colour.
        /// </summary>
        /// <param name="length">Length of the sequence.</param>
        /// <param name="initializer">Function to initialize the components from the 1-based index.</param>
        public colors(int length, Func<int, QColor> initializer)
        {
            value = new List<QColor>(length);
            // The initializer receives the 1-based index, 1 to length, to match the indexing used
            // everywhere else in this class.
            for (int i = 0; i < length; i++) value.Add(initializer(i + 1));
        }

        /// <summary>
        /// Construct a sequence with the same value for each component.
        /// </summary>
        /// <param name="length">Length of the sequence.</param>
        /// <param name="value">Value.</param>
        public colors(int length, QColor value)
        {
            this.value = new List<QColor>(length);
            for (int i = 0; i < length; i++) this.value.Add(value);
        }

        /// <summary>
        /// Construct a sequence of transparent colours with a given length.
        /// </summary>
        /// <param name="length">Length.</param>
        public colors(int length) : this(length, QColor.Transparent)
        {
        }

        internal colors(colors colorVector)
        {
            // The list is copied, so setting entries in the copy never changes the source
            // sequence.
            value = new List<QColor>(colorVector.value);
        }

        /// <summary>
        /// Construct a sequence from a C# value collection.
        /// </summary>
        /// <param name="value">C# value collection.</param>
        public colors(QColor[] value)
        {
            this.value = new List<QColor>(value);
        }

        internal colors(IEnumerable<QColor> enumerator)
        {
            value = new List<QColor>(enumerator);
        }

        /// <summary>
        /// Construct a sequence from a tabular data source.
        /// </summary>
        /// <param name="data">Data source.</param>
        public static colors dense(IQTabularData data)
        {
            return new colors(data);
        }
        /// <summary>
        /// Construct a sequence from a function and casting the value to a colour.
        /// </summary>
        /// <param name="length">Length of the sequence.</param>
        /// <param name="initializer">Function to initialize the components from the 1-based index.</param>
        public static colors dense(int length, Func<int, QColor> initializer)
        {
            return new colors(length, initializer);
        }

        /// <summary>
        /// Construct a sequence with the same value for each component.
        /// </summary>
        /// <param name="length">Length of the sequence.</param>
        /// <param name="value">Value.</param>
        public static colors dense(int length, QColor value)
        {
            return new colors(length, value);
        }

        /// <summary>
        /// Construct a sequence of transparent colours with a given length.
        /// </summary>
        /// <param name="length">Length.</param>
        public static colors dense(int length)
        {
            return new colors(length);
        }

        /// <summary>
        /// Get the colour at a specified 1-based <code>index</code>.
        /// </summary>
        /// <param name="index">Index where to get the color from.</param>
        /// <returns>Color at index.</returns>
        public QColor this[int index] { get => this.at(index); set => this.at(index, value); }

        /// <summary>
        /// Test a sequence against another for equality.
        /// </summary>
        /// <param name="lhs">Left hand side.</param>
        /// <param name="rhs">Right hand side.</param>
        /// <returns>True if equal else false.</returns>
        public static bool operator ==(colors lhs, colors rhs)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(lhs, rhs)) return true;

            // If one is null, but not both, return false.
            if (((object)lhs == null) || ((object)rhs == null)) return false;

            // Compares element by element and in order, so sequences of different lengths, or the
            // same colours in another order, are unequal.
            return System.Linq.Enumerable.SequenceEqual(lhs.value, rhs.value);
        }

        /// <summary>
        /// Test a sequence against another for inequality.
        /// </summary>
        /// <param name="lhs">Left hand side.</param>
        /// <param name="rhs">Right hand side.</param>
        /// <returns>True if unequal else false.</returns>
        public static bool operator !=(colors lhs, colors rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Test a sequence against another object for equality.
        /// </summary>
        /// <param name="obj">Object to check if this sequence is equal to.</param>
        /// <returns>True if <code>obj</code> is a colour sequence with the same components.</returns>
        public override bool Equals(object obj)
        {
            // A null object, or an object that is not a colour sequence, is never equal.
            if (obj == null || !(obj is colors)) return false;

            return (this == (obj as colors));
        }

        /// <summary>
        /// Return sequence's hashcode.
        /// </summary>
        /// <returns>Hashcode.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                foreach (QColor c in value) hash = hash * 31 + EqualityComparer<QColor>.Default.GetHashCode(c);
                return hash;
            }
        }

        /// <summary>
        /// Return sequence's length.
        /// </summary>
        public int count => value.Count;

        /// <summary>
        /// Methoe for accessing color at a specified 1-based <code>index</code>.
        /// </summary>
        /// <param name="index">Index where to get the color from.</param>
        /// <returns>Color at index.</returns>
        public QColor at(int index)
        {
            // Indices run from 1 to count; an empty sequence rejects every index.
            if (index < 1 || index > value.Count) throw new System.ArgumentOutOfRangeException("index");
            return value[index - 1];
        }
        /// <summary>
        /// Method to update the colour at a specified 1-based <code>index</code>.
        /// </summary>
        /// <param name="index">Index where to set the colour in.</param>
        /// <param name="value">Colour to set at <code>index</code>.</param>
        public void at(int index, QColor value)
        {
            if (index < 1 || index > this.value.Count) throw new System.ArgumentOutOfRangeException("index");
            this.value[index - 1] = value;
        }

        /// <summary>
        /// Return a slice from a given 1-based index.
        /// </summary>
        /// <param name="index">1-based index.</param>
        /// <returns>Vector slice.</returns>
        public colors subvector(int index)
        {
            // Slices to the end: on a length-5 sequence, index 2 gives count 5 - 2 + 1 = 4.
            return subvector(index, value.Count - index + 1);
        }
        /// <summary>
        /// Return a slice of a specified length from a given 1-based index.
        /// </summary>
        /// <param name="index">1-based index.</param>
        /// <param name="count">Length of the slice.</param>
        /// <returns>Vector slice.</returns>
        public colors subvector(int index, int count)
        {
            if (index < 1 || index > value.Count) throw new System.ArgumentOutOfRangeException("index");
            // count 0 is allowed and gives an empty slice, but index must still lie within 1 to
            // count.
            if (count < 0 || index+count-1 > value.Count) throw new System.ArgumentOutOfRangeException("count");

            int i, j; colors colors;

            // The result is pre-filled with transparent entries so that it can be assigned by
            // index. j keeps the 0-based start so that the offset i - j maps to 0-based targets.
            colors = new colors(count); j = (index=index-1);
            for (i = index; i < j+count; i++) colors.value[i - j] = value[i];
            return colors;
        }

        private IEnumerable<QColor> GetMaskedElementsEnumerator(vector mask)
        {
            int i = 1;
            while (i <= count)
            {
                // The mask is read with 1-based indices, and any nonzero entry selects the colour
                // at the same position.
                if (mask.at(i) != 0) yield return value[i - 1];
                i++;
            }
        }

        /// <summary>
        /// Return a masked slice of values <code>{index : mask[index] <> 0}</code> in a specified index, length.
        /// </summary>
        /// <param name="mask">Mask.</param>
        /// <returns>Masked values.</returns>
        public colors subvector(vector mask)
        {
            // The mask must have exactly one entry per colour.
            if (count != mask.count) throw new ArgumentException(string.Format(CoreResources.InvalidMaskVectorLength_Expected_Actual, mask.count, count), "mask");
            return new colors(GetMaskedElementsEnumerator(mask));
        }

        /// <summary>
        /// Method to update a slice with length <code>count</code> from a given 1-based index with colours in the source colour vector.
        /// </summary>
        /// <param name="index">Start index to update.</param>
        /// <param name="count">Count values to from source vector. <code>output[index] = value[0]</code>, ..., <code>output[index+count-1] = value[count-1]</code></param>
        /// <param name="value">Source vector from which to update the colour vector.</param>
        public void subvector(int index, int count, colors value)
        {
            if (index < 1 || index > this.value.Count) throw new System.ArgumentOutOfRangeException("index");
            // The target range index..index+count-1 must fit. The source must hold at least count
            // colours, otherwise at() throws after earlier positions are already written.
            if (count < 0 || index + count - 1 > this.value.Count) throw new System.ArgumentOutOfRangeException("count");

            int i;

            index = index - 1;
            for (i = 0; i < count; i++) this.value[index + i] = value.at(i + 1);
        }

        /// <summary>
        /// Method to replace a slice of colours from a given 1-based index with colours in the source colour vector.
        /// </summary>
        /// <param name="index">Start index to update.</param>
        /// <param name="value">Source vector from which to update the colour vector.</param>
        public void subvector(int index, colors value)
        {
            subvector(index, value.count, value);
        }

        /// <summary>
        /// Return a deep copy of the colour vector.
        /// </summary>
        /// <returns>Deep copy of the colour vector.</returns>
        public colors clone()
        {
            return new colors(this);
        }

        /// <summary>
        /// Method to cyclically shift a vector by a specified <code>shift</code>.
        /// </summary>
        /// <param name="shift">Shift value.</param>
        /// <returns>Cyclically shifted vector.</returns>
        public colors cycle(int shift = 1)
        {
            // In C#, % keeps the sign of the dividend, so adding count makes the offset
            // non-negative. With count 4 and shift -5: -5 % 4 = -1, plus 4 = 3, so result[0] =
            // value[3]. With shift 1, result[0] = value[1].
            shift = shift % value.Count + value.Count;
            colors shifted = new colors(value.Count);
            for (int i = 0; i < value.Count; i++) shifted.value[i] = value[(i + shift) % value.Count];
            return shifted;
        }
        /// <summary>
        /// Method to permute a colour vector.
        /// </summary>
        /// <param name="permutation">Permutation vector.</param>
        /// <returns>A new permuted colour vector.</returns>
        public colors permute(QPermutation permutation)
        {
            // The permutation must have the same dimension as the sequence length.
            if (permutation.dimension != value.Count) throw new ArgumentException(string.Format(CoreResources.InvalidColumnDimension_Expected_Actual, value.Count, permutation.dimension));
            colors colors = new colors(value.Count);
            // The colour at position i moves to position permutation[i]; at() rejects any target
            // outside 1 to count.
            for (int i = 1; i <= value.Count; i++) colors.at(permutation[i], this.at(i));
            return colors;
        }

        /// <summary>
        /// Component 2 is green, 3 is blue and 4 is alpha; any other value, including 1, falls
        /// through to red.
        /// </summary>
        private float getColorCoordinate(QColor color, int component)
        {
            switch (component)
            {
                case 2: return color.Green();
                case 3: return color.Blue();
                case 4: return color.Alpha();
                default: return color.Red();
            }
        }

        /// <summary>
        /// Return a matrix representing the color coordinates.
        /// </summary>
        /// <returns>A floating numeric matrix.</returns>
        public matrixf toFloat()
        {
            // Gives one row per colour and four columns in the order red, green, blue, alpha. Rows
            // are read with the 1-based at(), so the matrix initializer must supply 1-based row
            // indices.
            return new matrixf(count, 4, (r, c) => getColorCoordinate(at(r), c));
        }

        /// <summary>
        /// Method that returns a string representation of the colour vector.
        /// </summary>
        /// <returns>String representation of the colour vector.</returns>
        public override string ToString()
        {
            return value.ToString();
        }

        /// <summary>
        /// Return a C# array containing the colours, in insertion order, 
        /// that make up the colour vector.
        /// </summary>
        /// <returns>Colour array.</returns>
        public QColor[] ToArray()
        {
            // The returned array is a separate copy, so changing it leaves the sequence unchanged.
            return value.ToArray();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that iterates through the collection.</returns>
        public System.Collections.Generic.IEnumerator<QColor> GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<QColor>)value).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)value).GetEnumerator();
        }
    }
}
