/*
 * Default settings for XY plots, in which a single linear grow-and-shrink axis from -1 to 1 with
 * all grid lines serves as both X and Y. Pan, tap and zoom are always enabled.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QXYPlotDefaults : IQPlotDefaults
    {
        /// <summary>
        /// X and Y both return this one object, so they are the same reference.
        /// </summary>
        private QAxisDefaults axis;

        private static QXYPlotDefaults instance;

        public QXYPlotDefaults()
        {
            axis = new QAxisDefaults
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
            get { return axis; }
        }

        public IQAxisDefaults Y
        {
            get { return axis; }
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

        public static QXYPlotDefaults Instance
        {
            get
            {
                // Created without locking on first read; the public constructor allows further
                // instances.
                if (instance == null)
                {
                    instance = new QXYPlotDefaults();
                }

                return instance;
            }
        }
    }
}
