// Stands in for Android.Locations.LocationManager, Location and ILocationListener of Xamarin's
// Mono.Android (android.location.*): the phone's position from its GPS and network providers. The
// manager keeps which listener wants which provider's updates; a fix that
// the host pushes (Device.PushLocation) goes to the listeners of its provider on the UI loop, as Android
// delivers it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
    [Register("android/location/LocationManager", DoNotGenerateAcw = true)]
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        static readonly LocationManager instance = new LocationManager();

        readonly object sync = new object();
        readonly List<KeyValuePair<ILocationListener, string>> requests = new List<KeyValuePair<ILocationListener, string>>();

        LocationManager()
        {
        }

        /// <summary>
        /// The phone's location manager, the service Context.LocationService names.
        /// </summary>
        internal static LocationManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Sends the provider's fixes to the listener (the time and distance between them are hints the
        /// stand-in doesn't need: each fix pushed is sent).
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            if (provider != GpsProvider && provider != NetworkProvider)
            {
                throw new ArgumentException("provider doesn't exist: " + provider);
            }
            if (listener == null)
            {
                throw new ArgumentException("invalid listener: null");
            }
            lock (sync)
            {
                if (!requests.Any(pair => pair.Key == listener && pair.Value == provider))
                {
                    requests.Add(new KeyValuePair<ILocationListener, string>(listener, provider));
                }
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (sync)
            {
                requests.RemoveAll(pair => pair.Key == listener);
            }
        }

        /// <summary>
        /// Queues a fix to the listeners of its provider.
        /// </summary>
        internal void Push(Location location)
        {
            Looper.MainLooper.Enqueue(() =>
            {
                List<ILocationListener> listeners;
                lock (sync)
                {
                    listeners = requests.Where(pair => pair.Value == location.Provider).Select(pair => pair.Key).ToList();
                }
                foreach (ILocationListener listener in listeners)
                {
                    listener.OnLocationChanged(location);
                }
            }, 0);
        }
    }

    [Register("android/location/Location", DoNotGenerateAcw = true)]
    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        /// <summary>
        /// Degrees north.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Degrees east.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Metres above the WGS 84 ellipsoid.
        /// </summary>
        public double Altitude { get; set; }

        /// <summary>
        /// Metres a second over the ground.
        /// </summary>
        public float Speed { get; set; }

        /// <summary>
        /// Degrees east of true north that the phone moves to.
        /// </summary>
        public float Bearing { get; set; }

        /// <summary>
        /// When the fix was taken, in milliseconds since 1970 (UTC).
        /// </summary>
        public long Time { get; set; }
    }

    [Register("android/location/LocationListener", DoNotGenerateAcw = true)]
    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    /// <summary>
    /// A provider's state, with Android's values (LocationProvider.*).
    /// </summary>
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }
}
