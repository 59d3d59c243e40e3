namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// The magnetometer only supplies the start and stop hooks; storage, reorientation and events
    /// come from the base motion sensor.
    /// </summary>
    public class QModelMagnetometer : QModelMotionSensor
    {
        /// <summary>
        /// Constructor intializes the QModelMagnetometer object.
        /// </summary>
        public QModelMagnetometer(IQModel parent)
            : base(parent, "magnetometer")
        {
            
        }

        /// <summary>
        /// Starts updating the motion sensor.
        /// </summary>
        public override void Start()
        {
            QContext.Sensors.StartMagnetometerUpdates(HandleMotionSensor);
        }

        /// <summary>
        /// Stops updating the motion sensor.
        /// </summary>
        public override void Stop()
        {
            // Passes the same handler given to start, so this model's subscription is the one
            // removed.
            QContext.Sensors.StopMagnetometerUpdates(HandleMotionSensor);
        }
    }
}
