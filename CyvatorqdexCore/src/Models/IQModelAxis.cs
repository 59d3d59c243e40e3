/*
 * Plot axis contract that combines a plot element, a simple title and IQAxis. Min and Max have
 * getters only, so through this interface the range changes only via SetRange or SetRangeSilent.
 * Several members carry QScriptable.
 */
using System;

using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelAxis : IQModelPlotElement, IQModelSimpleTitle, IQAxis
    {
        QAxisDimension Dimension { get; }

        bool DisplayMajorGridLines { get; set; }
        bool DisplayMinorGridLines { get; set; }

        QAxisType Type { get; }

        [QScriptable]
        QAxisScaling Scaling { get; set; }

        QModelGridLines Gridlines { get; }

        [QScriptable]
        double Min { get; }

        [QScriptable]
        double Max { get; }

        [QScriptable]
        void SetDefaults();

        [QScriptable]
        void SetRange(double min, double max);

        void SetRangeSilent(double min, double max);

        bool Manual { get; set; }

        /// <summary>
        /// Unlike the Manual setter, this method returns a bool.
        /// </summary>
        bool SetManualSilently(bool value);
    }
}
