using System;

using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Wraps the platform location feed as a read-only value; every reading is stored under the
    /// model's write lock and every property reads under the read lock.
    /// </summary>
    public class QModelLocation : QModel, IQValue<QLocation>
    {
        private Action ValueChangedAction;
        private QLocation value;
        private QLocationAccuracy accuracy;

        /// <summary>
        /// The latitude of the location.
        /// </summary>
        public double Latitude
        {
            get
            {
                // Taking the read lock means a reader never sees a location that is half replaced
                // by the sensor callback.
                AcquireReadLock();
                try
                {
                    return value.Latitude;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// The longitude of the location.
        /// </summary>
        public double Longitude
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return value.Longitude;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// The altitude of the location.
        /// </summary>
        public double Altitude
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return value.Altitude;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// The speed of the device while moving.
        /// </summary>
        public double Speed
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return value.Speed;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// The bearing of travel relative to true north.
        /// </summary>
        public double Bearing
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return value.Bearing;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// The timestamp of the location.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return value.Timestamp;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// The location property.
        /// </summary>
        public QLocation Value
        {
            // Returns the whole location under one read lock, so the fields come from the same
            // reading; reading Latitude and then Longitude separately may mix two readings.
            get
            {
                AcquireReadLock();
                try
                {
                    return this.value;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// This event occurs every time the value is changed. 
        /// </summary>
        public event QValueChangedHandler<QLocation> OnValueChanged;

        /// <summary>
        /// This method cannot be called for location models because this property is immutable.
        /// </summary>
        /// <param name="value">Not applicable.</param>
        public void ValueChanged(QLocation value)
        {
            // This value only comes from the sensor, so writing to it from a binding is always
            // rejected.
            throw new NotSupportedException(string.Format(CoreResources.SensorReadOnly_Name, "location"));
        }

        /// <summary>
        /// This function handles the location callback.
        /// </summary>
        /// <param name="location">The new location.</param>
        protected void HandleLocationSensor(QLocation location)
        {
            // The location is replaced under the write lock so that readers holding the read lock
            // always see either the old reading or the new one.
            AcquireWriteLock();
            try
            {
                value = location;
            }
            catch (Exception error)
            {
                // On failure the updates are stopped before logging and alerting, so a faulty feed
                // does not keep raising the same error.
                Stop();
                QLog.LogException(this, error, QLogLevel.Error);
                QException.Alert(error);
            }
            finally
            {
                ReleaseWriteLock();
            }

            // The event is raised after the lock is released, so handlers that read the properties
            // do not run while the write lock is still held.
            if (OnValueChanged != null)
                DoPropertyEvent(ValueChangedAction);
        }

        /// <summary>
        /// Constructor intializes the QModelLocation object.
        /// </summary>
        public QModelLocation(IQModel parent, QLocationAccuracy accuracy)
            : base(parent)
        {
            this.accuracy = accuracy;
            // The handler reads the field directly, so it gets whatever value is current when the
            // event runs, not necessarily the reading that triggered it.
            ValueChangedAction = () =>
            {
                OnValueChanged?.Invoke(value);
            };
        }

        /// <summary>
        /// Starts updating the location.
        /// </summary>
        public void Start()
        {
            // The same accuracy and handler must be passed to the stop call so that this
            // subscription is the one removed.
            QContext.Sensors.StartLocationUpdates(accuracy, HandleLocationSensor);
        }

        /// <summary>
        /// Stops updating the location.
        /// </summary>
        public void Stop()
        {
            QContext.Sensors.StopLocationUpdates(accuracy, HandleLocationSensor);
        }

        /// <summary>
        /// Deallocates the model.        
        /// </summary>
        /// <param name="disposing">If true, then also deallocate managed resources. Destructors can only deallocate unmanaged resources.</param>   
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stopping on dispose unhooks the callback, so a disposed model no longer receives
                // readings.
                Stop();
            }

            base.Dispose(disposing);
        }
    }
}
