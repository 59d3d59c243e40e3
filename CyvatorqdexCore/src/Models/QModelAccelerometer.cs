/*
 * Motion sensor model named "accelerometer" that routes platform accelerometer updates into the
 * inherited HandleMotionSensor callback between Start and Stop.
 */
namespace Cyvator.qdex.Core.Models
{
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
            // Passes the same handler that Start registered, so the two calls pair up.
            QContext.Sensors.StopAccelerometerUpdates(HandleMotionSensor);
        }
    }
}
