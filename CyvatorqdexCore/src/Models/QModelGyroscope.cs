/*
 * Model that starts and stops the platform's gyroscope readings, passing each three-value reading
 * to the HandleMotionSensor method it inherits.
 */
namespace Cyvator.qdex.Core.Models
{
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
