using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements the default axis settings.
    /// </summary>
    /// <seealso cref="Cyvator.qdex.Core.Models.IQAxisDefaults" />
    public class QAxisDefaults : IQAxisDefaults
    {
        /// <summary>
        /// Gets or sets a <see cref="QAxisType" /> defining the default type of the axis.
        /// </summary>
        public QAxisType Type { get; set; }

        /// <summary>
        /// Gets or sets a <see cref="Cyvator.qdex.Core.Models.QAxisScaling" /> defining the default scaling of the axis.
        /// </summary>
        public QAxisScaling Scaling { get; set; }

        /// <summary>
        /// Gets or sets a value defining the minimum default visible range of the axis.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets a value defining the maximum default visible range of the axis.
        /// </summary>
        public double Max { get; set; }

        /// <summary>
        /// Gets or sets a value defining whether to display the major grid lines by default.
        /// </summary>
        public bool DisplayMajorGridLines { get; set; }

        /// <summary>
        /// Gets or sets a value defining whether to display the minor grid lines by default.
        /// </summary>
        public bool DisplayMinorGridLines { get; set; }
    }
}
