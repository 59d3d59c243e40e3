/*
 * Connects Android's SensorManager and LocationManager to the core's sensor interface through one
 * shared listener object. Each started motion callback is wrapped in a handler. The handlers are
 * combined into one multicast delegate per sensor type, and the platform listener is registered
 * with the first handler and unregistered with the last. Location callbacks are kept per requested
 * accuracy, and every start or stop chooses one provider again for all of them; each reading
 * becomes a QLocation passed to every callback. Both tables are used under locks, and services are
 * looked up from QAndroidContext.CurrentContext on each use, so with no current context starts
 * return false and stops leave the platform untouched.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Locations;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Sensors;

namespace Cyvator.qdex.Play.Droid
{
    /// <summary>
    /// Android sensors: motion readings from the SensorManager and location readings from the
    /// LocationManager, handed on to the callbacks the core registers.
    /// </summary>
    public class QAndroidSensors : Java.Lang.Object, IQSensors, ISensorEventListener, ILocationListener
    {
        #region Static

        /// <summary>
        /// Identifies this permission request in the permission result the activity receives.
        /// </summary>
        private const int LOCATION_PERMISSION_REQUEST_CODE = 1;
        /// <summary>
        /// Milliseconds between location updates.
        /// </summary>
        private const long LOCATION_UPDATE_INTERVAL = 1000;

        /// <summary>
        /// Lazy builds the single instance on the first read of Instance, and its default mode is
        /// thread-safe, so concurrent first reads still share one object; the private constructor
        /// prevents any other.
        /// </summary>
        private static readonly Lazy<QAndroidSensors> instance = new Lazy<QAndroidSensors>(() => new QAndroidSensors());

        /// <summary>
        /// Shared instance
        /// </summary>
        public static QAndroidSensors Instance
        {
            get
            {
                return instance.Value;
            }
        }

        #endregion

        #region Instance Variables

        /// <summary>
        /// One handler per sensor type, combining every callback started for that sensor.
        /// </summary>
        private readonly Dictionary<SensorType, QSensorHandler> sensorHandlers = new Dictionary<SensorType, QSensorHandler>();
        /// <summary>
        /// The handler made for each started callback, so the matching Stop removes it.
        /// </summary>
        private readonly Dictionary<Tuple<SensorType, Action<double, double, double>>, QSensorHandler> sensorCallbacks = new Dictionary<Tuple<SensorType, Action<double, double, double>>, QSensorHandler>();
        /// <summary>
        /// One combined delegate per requested accuracy; ConnectLocationClient chooses the provider
        /// from the keys alone, and a callback started under two accuracies receives each reading
        /// twice.
        /// </summary>
        private readonly Dictionary<QLocationAccuracy, Action<QLocation>> locationCallbacks = new Dictionary<QLocationAccuracy, Action<QLocation>>();

        #endregion

        #region Properties

        /// <summary>
        /// Looked up again on every use, so it follows whatever QAndroidContext.CurrentContext is
        /// at that moment and is null while there is none.
        /// </summary>
        private SensorManager SensorManager
        {
            get
            {
                return QAndroidContext.CurrentContext?.GetSystemService(Context.SensorService) as SensorManager;
            }
        }

        private LocationManager LocationManager
        {
            get
            {
                return QAndroidContext.CurrentContext?.GetSystemService(Context.LocationService) as LocationManager;
            }
        }

        #endregion

        private QAndroidSensors()
        {
        }

        #region Motion sensors

        public bool StartAccelerometerUpdates(Action<double, double, double> accelerometer)
        {
            return StartSensorUpdates(SensorType.Accelerometer, accelerometer);
        }

        public void StopAccelerometerUpdates(Action<double, double, double> accelerometer)
        {
            StopSensorUpdates(SensorType.Accelerometer, accelerometer);
        }

        public bool StartGyroscopeUpdates(Action<double, double, double> gyroscope)
        {
            return StartSensorUpdates(SensorType.Gyroscope, gyroscope);
        }

        public void StopGyroscopeUpdates(Action<double, double, double> gyroscope)
        {
            StopSensorUpdates(SensorType.Gyroscope, gyroscope);
        }

        public bool StartMagnetometerUpdates(Action<double, double, double> magnetometer)
        {
            return StartSensorUpdates(SensorType.MagneticField, magnetometer);
        }

        public void StopMagnetometerUpdates(Action<double, double, double> magnetometer)
        {
            StopSensorUpdates(SensorType.MagneticField, magnetometer);
        }

        /// <summary>
        /// False when the device has no such sensor. The listener is registered with the first
        /// callback for a sensor.
        /// </summary>
        private bool StartSensorUpdates(SensorType type, Action<double, double, double> callback)
        {
            var sensorManager = SensorManager;
            var sensor = sensorManager?.GetDefaultSensor(type);
            // With no sensor manager or no default sensor of this type, nothing is recorded, so a
            // later Stop for this callback finds no key and returns.
            if (sensor == null)
            {
                return false;
            }

            lock (sensorHandlers)
            {
                // The key compares delegates by target and method, so a new delegate made from the
                // same method group, as each Start and Stop of a model creates, finds the same
                // entry; a second Start of it adds nothing.
                var key = Tuple.Create(type, callback);
                if (sensorCallbacks.ContainsKey(key))
                {
                    return true;
                }

                // Each wrapper passes on the first three event values, which for the
                // accelerometer, gyroscope and magnetic field sensors are the x, y and z axes.
                QSensorHandler handler = e => callback(e.Values[0], e.Values[1], e.Values[2]);
                sensorCallbacks.Add(key, handler);

                QSensorHandler current;
                sensorHandlers.TryGetValue(type, out current);
                // Adding to a null delegate gives the handler alone, so the first callback of a
                // type starts a new chain; later ones are appended and run in start order.
                sensorHandlers[type] = current + handler;
                if (current == null)
                {
                    // One registration serves the whole combined delegate, so it is made only for
                    // the first handler of the type; the result tells whether Android accepted it.
                    return sensorManager.RegisterListener(this, sensor, SensorDelay.Game);
                }
            }
            return true;
        }

        /// <summary>
        /// The listener is unregistered from the sensor when its last callback stops.
        /// </summary>
        private void StopSensorUpdates(SensorType type, Action<double, double, double> callback)
        {
            lock (sensorHandlers)
            {
                var key = Tuple.Create(type, callback);
                QSensorHandler handler;
                if (!sensorCallbacks.TryGetValue(key, out handler))
                {
                    return;
                }
                sensorCallbacks.Remove(key);

                // Subtraction removes the exact wrapper found through the key, so the other
                // callbacks for this sensor stay; a null result means it was the last one.
                var remaining = sensorHandlers[type] - handler;
                if (remaining != null)
                {
                    sensorHandlers[type] = remaining;
                    return;
                }
                sensorHandlers.Remove(type);
            }

            // Reached only after the last callback of this type was removed; the listener is
            // unregistered from this sensor alone, so other sensor types keep delivering.
            var sensorManager = SensorManager;
            sensorManager?.UnregisterListener(this, sensorManager.GetDefaultSensor(type));
        }

        public void OnSensorChanged(SensorEvent e)
        {
            QSensorHandler handler;
            lock (sensorHandlers)
            {
                // The delegate is read under the lock and invoked outside it; delegates are
                // immutable, so a Start or Stop during the call only affects later events.
                sensorHandlers.TryGetValue(e.Sensor.Type, out handler);
            }
            handler?.Invoke(e);
        }

        public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
        {
        }

        #endregion

        #region Location

        /// <summary>
        /// Without the location permission it is asked for first; the reading activity connects
        /// the location client once it is granted.
        /// </summary>
        public bool StartLocationUpdates(QLocationAccuracy accuracy, Action<QLocation> location)
        {
            var context = QAndroidContext.CurrentContext;
            if (LocationManager == null)
            {
                return false;
            }

            lock (locationCallbacks)
            {
                Action<QLocation> current;
                locationCallbacks.TryGetValue(accuracy, out current);
                // Callbacks are appended per accuracy, so a callback started twice under one
                // accuracy is called twice per reading until it is stopped twice.
                locationCallbacks[accuracy] = current + location;
            }

            // Without the permission the request is shown and true is still returned; the callback
            // stays registered for when the client connects.
            if (ContextCompat.CheckSelfPermission(context, Manifest.Permission.AccessFineLocation) == Permission.Granted)
            {
                ConnectLocationClient();
            }
            else
            {
                ActivityCompat.RequestPermissions(context, new[] { Manifest.Permission.AccessFineLocation }, LOCATION_PERMISSION_REQUEST_CODE);
            }
            return true;
        }

        public void StopLocationUpdates(QLocationAccuracy accuracy, Action<QLocation> location)
        {
            lock (locationCallbacks)
            {
                Action<QLocation> current;
                if (!locationCallbacks.TryGetValue(accuracy, out current))
                {
                    return;
                }

                // Removes the last occurrence of an equal delegate; a callback not registered
                // under this accuracy leaves the chain unchanged.
                current -= location;
                if (current != null)
                {
                    locationCallbacks[accuracy] = current;
                }
                else
                {
                    locationCallbacks.Remove(accuracy);
                }
            }
            // Chooses the provider again for the accuracies that remain, e.g. falling back to the
            // network once the last request at Good or below stops, and requests nothing once the
            // table is empty.
            ConnectLocationClient();
        }

        /// <summary>
        /// Requests location updates for the callbacks started so far, from the GPS when one of
        /// them asks for good accuracy or better, else from the network; with none left it stops
        /// the updates.
        /// </summary>
        public void ConnectLocationClient()
        {
            var locationManager = LocationManager;
            if (locationManager == null)
            {
                return;
            }

            // Clears the earlier request first so the choice below replaces it; when no provider
            // is chosen nothing is requested again, which is how the last stop ends the updates.
            locationManager.RemoveUpdates(this);

            string provider = null;
            lock (locationCallbacks)
            {
                // GPS wins whatever the key order: with keys Good and a value above Good the
                // result is GPS, with only values above Good it is the network provider, and with
                // no keys it stays null.
                foreach (var accuracy in locationCallbacks.Keys)
                {
                    if (accuracy <= QLocationAccuracy.Good)
                    {
                        provider = LocationManager.GpsProvider;
                    }
                    else if (provider == null)
                    {
                        provider = LocationManager.NetworkProvider;
                    }
                }
            }

            if (provider != null)
            {
                // Minimum time LOCATION_UPDATE_INTERVAL ms and minimum distance 0, so updates are
                // limited by time only, not by movement.
                locationManager.RequestLocationUpdates(provider, LOCATION_UPDATE_INTERVAL, 0, this);
            }
        }

        public void OnLocationChanged(Location location)
        {
            // Location.Time is milliseconds since the Unix epoch in UTC, converted here to a UTC
            // DateTime; one reading object is shared by all callbacks.
            var reading = new QLocation(location.Latitude, location.Longitude, location.Altitude, location.Speed, location.Bearing,
                                        DateTimeOffset.FromUnixTimeMilliseconds(location.Time).UtcDateTime);

            // Copied under the lock and called outside it, so a callback can start or stop
            // location updates without the dictionary changing while it is enumerated.
            var callbacks = new List<Action<QLocation>>();
            lock (locationCallbacks)
            {
                callbacks.AddRange(locationCallbacks.Values);
            }
            foreach (var callback in callbacks)
            {
                callback(reading);
            }
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Without a sensor argument the listener is unregistered from every sensor; the
                // tables are cleared afterwards, so any later event finds no handler.
                SensorManager?.UnregisterListener(this);
                LocationManager?.RemoveUpdates(this);
                lock (sensorHandlers)
                {
                    sensorHandlers.Clear();
                    sensorCallbacks.Clear();
                }
                lock (locationCallbacks)
                {
                    locationCallbacks.Clear();
                }
            }
            base.Dispose(disposing);
        }
    }
}
