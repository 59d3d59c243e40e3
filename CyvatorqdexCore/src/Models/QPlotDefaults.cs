/*
 * Default plot settings: a linear strip-chart X axis from 0 to 10 and a linear grow-and-shrink Y
 * axis from -1 to 1. Both axes show major and minor grid lines, and pan, tap and zoom are always
 * enabled. A shared Instance is created on first access.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QPlotDefaults : IQPlotDefaults
    {
        private QAxisDefaults xAxis;
        private QAxisDefaults yAxis;

        private static QPlotDefaults instance;

        public QPlotDefaults()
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

        public static QPlotDefaults Instance
        {
            get
            {
                // Created without locking on first read. The public constructor also allows
                // separate instances with their own axis objects.
                if (instance == null)
                {
                    instance = new QPlotDefaults();
                }

                return instance;
            }
        }
    }
}
