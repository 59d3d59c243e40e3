// Stands in for Android.Hardware.SensorManager, Sensor, SensorEvent and ISensorEventListener of Xamarin's
// Mono.Android (android.hardware.*): the phone's motion sensors (accelerometer, gyroscope, magnetic
// field). The manager keeps which listener is registered for which sensor; a reading that the host
// pushes (Device.PushSensorReading) goes to the listeners of that sensor on the UI loop, as Android
// delivers it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Hardware
{
    [Register("android/hardware/SensorManager", DoNotGenerateAcw = true)]
    public class SensorManager : Java.Lang.Object
    {
        static readonly SensorManager instance = new SensorManager();

        readonly object sync = new object();
        readonly List<Sensor> sensors = new List<Sensor>();
        readonly List<KeyValuePair<ISensorEventListener, Sensor>> registrations = new List<KeyValuePair<ISensorEventListener, Sensor>>();

        SensorManager()
        {
            sensors.Add(new Sensor(SensorType.Accelerometer));
            sensors.Add(new Sensor(SensorType.MagneticField));
            sensors.Add(new Sensor(SensorType.Gyroscope));
        }

        /// <summary>
        /// The phone's sensor manager, the service Context.SensorService names.
        /// </summary>
        internal static SensorManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The phone's sensor of a type, or null when it has none.
        /// </summary>
        public Sensor GetDefaultSensor(SensorType type)
        {
            return sensors.FirstOrDefault(sensor => sensor.Type == type);
        }

        /// <summary>
        /// Sends the sensor's readings to the listener; false when there is no sensor.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs)
        {
            if (listener == null || sensor == null)
            {
                return false;
            }
            lock (sync)
            {
                if (!registrations.Any(pair => pair.Key == listener && pair.Value == sensor))
                {
                    registrations.Add(new KeyValuePair<ISensorEventListener, Sensor>(listener, sensor));
                }
            }
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener, Sensor sensor)
        {
            lock (sync)
            {
                registrations.RemoveAll(pair => pair.Key == listener && pair.Value == sensor);
            }
        }

        /// <summary>
        /// Stops every sensor's readings going to the listener.
        /// </summary>
        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (sync)
            {
                registrations.RemoveAll(pair => pair.Key == listener);
            }
        }

        /// <summary>
        /// Queues a reading of the sensor of a type to the listeners registered for it; false when the
        /// phone has no such sensor.
        /// </summary>
        internal bool Push(SensorType type, float[] values)
        {
            Sensor sensor = GetDefaultSensor(type);
            if (sensor == null)
            {
                return false;
            }
            Looper.MainLooper.Enqueue(() =>
            {
                List<ISensorEventListener> listeners;
                lock (sync)
                {
                    listeners = registrations.Where(pair => pair.Value == sensor).Select(pair => pair.Key).ToList();
                }
                foreach (ISensorEventListener listener in listeners)
                {
                    listener.OnSensorChanged(new SensorEvent(sensor, (float[]) values.Clone()));
                }
            }, 0);
            return true;
        }
    }

    [Register("android/hardware/Sensor", DoNotGenerateAcw = true)]
    public sealed class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type)
        {
            Type = type;
        }

        public SensorType Type { get; }
    }

    /// <summary>
    /// A reading of a sensor: its values (x, y, z for the motion sensors).
    /// </summary>
    [Register("android/hardware/SensorEvent", DoNotGenerateAcw = true)]
    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, float[] values)
        {
            Sensor = sensor;
            Values = Array.AsReadOnly(values);
        }

        public Sensor Sensor { get; }

        public IList<float> Values { get; }
    }

    [Register("android/hardware/SensorEventListener", DoNotGenerateAcw = true)]
    public interface ISensorEventListener : IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);

        void OnSensorChanged(SensorEvent e);
    }

    /// <summary>
    /// The sensor types, with Android's values (Sensor.TYPE_*).
    /// </summary>
    public enum SensorType
    {
        Accelerometer = 1,
        MagneticField = 2,
        Gyroscope = 4
    }

    /// <summary>
    /// How often readings are wanted, with Android's values (SensorManager.SENSOR_DELAY_*).
    /// </summary>
    public enum SensorDelay
    {
        Fastest = 0,
        Game = 1,
        Ui = 2,
        Normal = 3
    }

    /// <summary>
    /// How far a reading can be trusted, with Android's values (SensorManager.SENSOR_STATUS_*).
    /// </summary>
    public enum SensorStatus
    {
        Unreliable = 0,
        AccuracyLow = 1,
        AccuracyMedium = 2,
        AccuracyHigh = 3
    }
}
