// Part of the Android stand-in (no counterpart in Mono.Android): the phone's sensors and position, for the
// host program (and tests) to move the phone. A reading or a fix goes to the app's listeners on the UI
// loop, which is run after, as when the host taps a view.
using Android.Hardware;
using Android.Locations;

namespace Android.Host
{
    public static partial class Device
    {
        /// <summary>
        /// A reading of the phone's sensor of a type (x, y, z: m/s² for the accelerometer, rad/s for
        /// the gyroscope, µT for the magnetic field), sent to the listeners registered for it; false
        /// when the phone has no such sensor.
        /// </summary>
        public static bool PushSensorReading(SensorType type, float x, float y, float z)
        {
            bool pushed = SensorManager.Instance.Push(type, new float[] { x, y, z });
            RunUiLoop();
            return pushed;
        }

        /// <summary>
        /// A position fix of a provider (LocationManager.GpsProvider or NetworkProvider), sent to the
        /// listeners that asked for that provider's updates.
        /// </summary>
        public static void PushLocation(Location location)
        {
            LocationManager.Instance.Push(location);
            RunUiLoop();
        }
    }
}
