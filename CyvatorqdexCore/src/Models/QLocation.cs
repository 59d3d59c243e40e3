using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// One reading of the location sensor. The default value, all zero, stands for no reading.
    /// </summary>
    public struct QLocation
    {
        /// <summary>
        /// The latitude, in degrees.
        /// </summary>
        public double Latitude { get; private set; }

        /// <summary>
        /// The longitude, in degrees.
        /// </summary>
        public double Longitude { get; private set; }

        /// <summary>
        /// The altitude, in metres.
        /// </summary>
        public double Altitude { get; private set; }

        /// <summary>
        /// The speed over ground, in metres per second.
        /// </summary>
        public double Speed { get; private set; }

        /// <summary>
        /// The bearing, in degrees east of true north.
        /// </summary>
        public double Bearing { get; private set; }

        /// <summary>
        /// The time of the reading.
        /// </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Creates a location reading.
        /// </summary>
        public QLocation(double latitude, double longitude, double altitude, double speed, double bearing, DateTime timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            Speed = speed;
            Bearing = bearing;
            Timestamp = timestamp;
        }
    }
}
