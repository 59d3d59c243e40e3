using System;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Base for three-axis sensors, holding the last reading under the model's read/write lock.
    /// </summary>
    public abstract class QModelMotionSensor : QModel, IQValue<vector>
    {
        private string sensorName;
        private Action ValueChangedAction;
        private double x;
        private double y;
        private double z;

        /// <summary>
        /// Abstract method that starts updating the motion sensor.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Abstract method that stops updating the motion sensor.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// The sensor's x axis heading.
        /// </summary>
        public double X
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return x;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// The sensor's y axis heading.
        /// </summary>
        public double Y
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return y;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// The sensor's z axis heading.
        /// </summary>
        public double Z
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return z;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }


        /// <summary>
        /// The sensor's x, y, and z axis heading grouped as a vector.
        /// </summary>
        public vector Value
        {
            get
            {
                AcquireReadLock();
                try
                {
                    // All three axes are read under one read lock, so the vector always comes from
                    // a single reading.
                    return new vector(x, y, z);
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
        }

        /// <summary>
        /// When true, the sensor's x and y axes are rotated to match the device's current rotation.
        /// </summary>
        public bool Reorient { get; set; }

        /// <summary>
        /// This event occurs every time the value is changed. 
        /// </summary>
        public event QValueChangedHandler<vector> OnValueChanged;

        /// <summary>
        /// This event is used internally to let another object track the value of this object.
        /// </summary>
        internal event Action<double, double, double> OnMotionChanged;

        /// <summary>
        /// This method cannot be called for motion sensor models because this property is immutable.
        /// </summary>
        /// <param name="value">Not applicable.</param>
        public void ValueChanged(vector value)
        {
            // Sensor values are produced only by the device, so writes through the binding always
            // throw.
            throw new NotSupportedException(string.Format(CoreResources.SensorReadOnly_Name, sensorName));
        }

        /// <summary>
        /// This function handles the motion sensor callback.
        /// </summary>
        /// <param name="x">The sensor's x axis heading.</param>
        /// <param name="y">The sensor's y axis heading.</param>
        /// <param name="z">The sensor's z axis heading.</param>
        protected void HandleMotionSensor(double x, double y, double z)
        {
            AcquireWriteLock();
            try
            {
                // The axes are turned to match the screen rotation, with z left unchanged. At 90
                // degrees a reading of (1, 2, 3) is stored as (-2, 1, 3).
                if (Reorient)
                {
                    // If the rotation is none of the four listed cases, the previous axes are kept
                    // unchanged.
                    switch (QContext.Device.CurrentRotation)
                    {
                        case QDeviceRotation.Rotated0:
                            this.x = x;
                            this.y = y;
                            this.z = z;
                            break;
                        case QDeviceRotation.Rotated90:
                            this.x = -y;
                            this.y = x;
                            this.z = z;
                            break;
                        case QDeviceRotation.Rotated180:
                            this.x = -x;
                            this.y = -y;
                            this.z = z;
                            break;
                        case QDeviceRotation.Rotated270:
                            this.x = y;
                            this.y = -x;
                            this.z = z;
                            break;
                    }
                }
                else
                {
                    this.x = x;
                    this.y = y;
                    this.z = z;
                }
            }
            catch (Exception error)
            {
                // A failing update stops the sensor so that it is not reported again on every
                // sample.
                Stop();
                QLog.LogException(this, error, QLogLevel.Error);
                QException.Alert(error);
            }
            finally
            {
                ReleaseWriteLock();
            }

            // The events are raised outside the lock, and only when a listener exists, to avoid
            // scheduling work that nobody uses.
            if (OnValueChanged != null || OnMotionChanged != null)
            {
                DoPropertyEvent(ValueChangedAction);
            }
        }

        /// <summary>
        /// Constructor intializes the QModelMotionSensor object.
        /// </summary>
        public QModelMotionSensor(IQModel parent, string name)
             : base(parent)
        {
            this.sensorName = name;
            Reorient = false;

            // The lambda reads the fields when it runs, so both events get the same x, y and z
            // only if no new reading arrives between them.
            ValueChangedAction = () =>
            {
                OnValueChanged?.Invoke(new vector(x, y, z));
                OnMotionChanged?.Invoke(x, y, z);
            };
        }

        /// <summary>
        /// Deallocates the model.        
        /// </summary>
        /// <param name="disposing">If true, then also deallocate managed resources. Destructors can only deallocate unmanaged resources.</param>   
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }

            base.Dispose(disposing);
        }
    }
}
