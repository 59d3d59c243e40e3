using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a structure that defines a range for a given axis.
    /// </summary>
    public struct QAxisRange
    {
        /// <summary>
        /// Gets or sets the min value of the range.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        public float Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of the range.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        public float Max { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Cyvator.qdex.Core.Models.QAxisRange" /> is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvator.qdex.Core.Models.QAxisRange" /> structure.
        /// </summary>
        /// <param name="min">The min.</param>
        /// <param name="max">The maximum.</param>
        public QAxisRange(float min, float max)
        {
            this.Min = min;
            this.Max = max;
            // The constructor sets IsValid to true, but default(QAxisRange) leaves it false, which
            // lets an unset range be recognised.
            IsValid = true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return String.Format("[QAxisRange: Min = {0}, Max = {1}, IsValid={2}]", this.Min, this.Max, this.IsValid);
        }
    }
}
