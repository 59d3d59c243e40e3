namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Sensor models pass the same HandleMotionSensor delegate to start and stop, so the stop call
    /// can find the matching subscription.
    /// </summary>
    public class QModelAccelerometer : QModelMotionSensor
    {
        public QModelAccelerometer(IQModel parent) : base(parent, "accelerometer")
        {
        }

        public override void Start()
        {
            QContext.Sensors.StartAccelerometerUpdates(HandleMotionSensor);
        }

        public override void Stop()
        {
            QContext.Sensors.StopAccelerometerUpdates(HandleMotionSensor);
        }
    }

    public class QModelGyroscope : QModelMotionSensor
    {
        public QModelGyroscope(IQModel parent) : base(parent, "gyroscope")
        {
        }

        public override void Start()
        {
            QContext.Sensors.StartGyroscopeUpdates(HandleMotionSensor);
        }

        public override void Stop()
        {
            QContext.Sensors.StopGyroscopeUpdates(HandleMotionSensor);
        }
    }
}
