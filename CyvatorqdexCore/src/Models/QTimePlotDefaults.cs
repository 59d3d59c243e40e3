/*
 * Default settings for time plots: the same values as QPlotDefaults. That means a strip-chart X
 * axis from 0 to 10, a grow-and-shrink Y axis from -1 to 1, all grid lines and all gestures
 * enabled. Its shared Instance and axis objects are separate from QPlotDefaults'.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QTimePlotDefaults : IQPlotDefaults
    {
        private QAxisDefaults xAxis;
        private QAxisDefaults yAxis;

        private static QTimePlotDefaults instance;

        public QTimePlotDefaults()
        {
            xAxis = new QAxisDefaults
            {
                Type = QAxisType.Linear,
                Scaling = QAxisScaling.StripChart,
                Min = 0,
                Max = 10,
                DisplayMajorGridLines = true,
                DisplayMinorGridLines = true
            };

            yAxis = new QAxisDefaults
            {
                Type = QAxisType.Linear,
                Scaling = QAxisScaling.GrowAndShrink,
                Min = -1,
                Max = 1,
                DisplayMajorGridLines = true,
                DisplayMinorGridLines = true
            };
        }

        public IQAxisDefaults X
        {
            get { return xAxis; }
        }

        public IQAxisDefaults Y
        {
            get { return yAxis; }
        }

        public QGestureMode PanMode
        {
            get { return QGestureMode.Enabled; }
        }

        public QGestureMode TapMode
        {
            get { return QGestureMode.Enabled; }
        }

        public QGestureMode ZoomMode
        {
            get { return QGestureMode.Enabled; }
        }

        public static QTimePlotDefaults Instance
        {
            get
            {
                // Created without locking on first read; the public constructor allows further
                // instances.
                if (instance == null)
                {
                    instance = new QTimePlotDefaults();
                }

                return instance;
            }
        }
    }
}
