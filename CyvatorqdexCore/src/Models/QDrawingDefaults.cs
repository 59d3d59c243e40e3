namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements the default plot settings exposed through <see cref="IQPlotDefaults" />.
    /// </summary>
    /// <seealso cref="Cyvator.qdex.Core.Models.IQPlotDefaults" />
    public class QDrawingDefaults : IQPlotDefaults
    {
        private QAxisDefaults axis;

        /// <summary>
        /// The lazy singleton is not locked, so two threads can each build an instance; since the
        /// defaults are the same either way, this only costs an extra object.
        /// </summary>
        private static QDrawingDefaults instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="QDrawingDefaults"/> class.
        /// </summary>
        public QDrawingDefaults()
        {
            this.axis = new QAxisDefaults();

            this.axis.Type = QAxisType.Linear;
            this.axis.Scaling = QAxisScaling.LockAspectRatio;
            this.axis.Min = -1;
            this.axis.Max = 1;
            this.axis.DisplayMajorGridLines = false;
            this.axis.DisplayMinorGridLines = false;
        }

        /// <summary>
        /// Gets the settings for the horizontal axis of the plot.
        /// </summary>
        public IQAxisDefaults X
        {
            // X and Y return the same settings object, so changing one axis through a cast also
            // changes the other.
            get { return this.axis; }
        }

        /// <summary>
        /// Gets the settings for the vertical axis of the plot.
        /// </summary>
        public IQAxisDefaults Y
        {
            get { return this.axis; }
        }

        /// <summary>
        /// Gets the panning mode.
        /// </summary>
        /// <value>
        /// The mode of the pan.
        /// </value>
        public QGestureMode PanMode
        {
            get { return QGestureMode.Disabled; }
        }

        /// <summary>
        /// Gets the tap mode.
        /// </summary>
        /// <value>
        /// The mode of the tap.
        /// </value>
        public QGestureMode TapMode
        {
            get { return QGestureMode.Disabled; }
        }

        /// <summary>
        /// Gets the zoom mode.
        /// </summary>
        /// <value>
        /// The mode of the zoom.
        /// </value>
        public QGestureMode ZoomMode
        {
            get { return QGestureMode.Disabled; }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static QDrawingDefaults Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new QDrawingDefaults();
                }

                return instance;
            }
        }
    }
}
