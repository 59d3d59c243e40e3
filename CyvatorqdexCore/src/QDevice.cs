/*
 * Base class for platform device classes: each public property gets its answer from an abstract
 * hook that the platform supplies. Fixed facts such as name, model, total memory, screen density
 * and hardware support are fetched once and cached in private fields. Changing readings such as
 * available memory, free storage, screen size, orientation and rotation are fetched on every read,
 * and each is also written to a protected field. DeviceInfo and DeviceInfoString combine these
 * properties into multi-line text. DeviceInfo is rebuilt on every read, while DeviceInfoString is
 * built once and kept.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    public abstract class QDevice : IQDevice
    {
        /// <summary>
        /// OSLocales returns this pair when the platform reports no locales, with the unknown
        /// marker first and the default second.
        /// </summary>
        public const string UnknownLocale = "??-??";
        public const string DefaultLocale = "en-us";
        /// <summary>
        /// Defaults exposed to subclasses. The division-safe number is 1, so a ratio with it as
        /// divisor stays finite; the other is 0.
        /// </summary>
        protected const string DEVICE_ATTRIBUTE_DEFAULT_STRING_VALUE = "Not Available";
        protected const double DEVICE_ATTRIBUTE_DEFAULT_NUMBER_VALUE_DIVISION_SAFE = 1;
        protected const double DEVICE_ATTRIBUTE_DEFAULT_NUMBER_VALUE_DIVISION_UNSAFE = 0;
        protected const bool DEVICE_ATTRIBUTE_DEFAULT_BOOLEAN_VALUE = false;
        protected const QDeviceOrientation DEVICE_ATTRIBUTE_DEFAULT_ORIENTATION_VALUE = QDeviceOrientation.Portrait;
        protected const QDeviceRotation DEVICE_ATTRIBUTE_DEFAULT_ROTATION_VALUE = QDeviceRotation.Rotated0;

        #region PlatformIndependent

        /// <summary>
        /// A null string means "not yet read", so a hook that returns null is called again on the
        /// next read instead of being cached.
        /// </summary>
        private string deviceName;
        private string deviceId;
        private string manufacturer;
        private string model;
        private string osVersion;

        /// <summary>
        /// Text built on the first read of DeviceInfoString and returned unchanged after that.
        /// </summary>
        private string deviceInfoString;

        /// <summary>
        /// Nullable, so "not yet read" is marked by null rather than by zero; a real reading of 0
        /// is still cached.
        /// </summary>
        private double? totalMemory;
        /// <summary>
        /// Overwritten on every read of the matching property, so they hold the last value any
        /// caller got.
        /// </summary>
        protected double availableMemory;
        protected double freeStorage;

        private double? screenDensity;
        /// <summary>
        /// Unlike screenDensity, this is refreshed by every read of ScreenSize.
        /// </summary>
        protected QSize<double> screenSize;

        /// <summary>
        /// Null until the first read, then fixed for the life of the object.
        /// </summary>
        private bool? isTablet;
        private bool? supportsBluetooth;
        private bool? supportsNFC;
        private bool? supportsTelephony;
        private bool? supportsVibrate;
        private bool? supportsWiFi;
        private bool? supportsOpenGL;

        /// <summary>
        /// The default orientation is cached after its first read; the current orientation and
        /// rotation are refreshed by every read.
        /// </summary>
        protected QDeviceOrientation? defaultOrientation;
        protected QDeviceOrientation currentOrientation;
        protected QDeviceRotation currentRotation;
        #endregion

        #region Platform Specific

        /// <summary>
        /// Platform hooks. Each one is called only by its matching public property, which decides
        /// whether the result is cached.
        /// </summary>
        protected abstract string GetDeviceName();

        protected abstract string GetDeviceId();

        protected abstract string GetManufacturer();

        protected abstract string GetModel();

        protected abstract string GetOSVersion();

        protected abstract double GetTotalMemory();

        protected abstract double GetAvailableMemory();

        protected abstract double GetFreeStorage();

        protected abstract double GetScreenDensity();

        protected abstract QSize<double> GetScreenSize();

        protected abstract bool GetIsTablet();

        protected abstract bool HasBluetooth();
        protected abstract bool HasNFC();
        protected abstract bool HasTelephony();
        protected abstract bool HasVibrate();
        protected abstract bool HasWiFi();
        protected abstract bool HasOpenGL();

        protected abstract QDeviceOrientation GetDefaultOrientation();

        protected abstract QDeviceOrientation GetCurrentOrientation();

        protected abstract QDeviceRotation GetCurrentRotation();
        
        /// <summary>
        /// The hooks from here down back expression-bodied properties that call them on every read,
        /// with no caching.
        /// </summary>
        protected abstract bool GetIsNetworkAvailable();

        protected abstract string GetOSName();

        protected abstract IEnumerable<string> GetOSLocales();

        protected abstract string GetApplicationVersion();

        protected abstract QNetworkConnection GetCurrentConnectionType();
        #endregion

        #region Public Members

        public string DeviceName
        {
            get
            {
                // Lazy read: the hook runs only while the field is still null.
                if (deviceName == null)
                {
                    deviceName = GetDeviceName();
                }

                return deviceName;
            }
        }

        public string DeviceId
        {
            get
            {
                if (deviceId == null)
                {
                    deviceId = GetDeviceId();
                }

                return deviceId;
            }
        }

        public string Manufacturer
        {
            get
            {
                if (manufacturer == null)
                {
                    manufacturer = GetManufacturer();
                }

                return manufacturer;
            }
        }

        public string Model
        {
            get
            {
                if (model == null)
                {
                    model = GetModel();
                }

                return model;
            }
        }

        public string OSVersion
        {
            get
            {
                if (osVersion == null)
                {
                    osVersion = GetOSVersion();
                }

                return osVersion;
            }
        }

        public double TotalMemory
        {
            get
            {
                // Uses HasValue rather than a zero test, so a total of 0 is kept and not fetched
                // again.
                if (!totalMemory.HasValue)
                {
                    totalMemory = GetTotalMemory();
                }

                return totalMemory.Value;
            }
        }

        public double AvailableMemory
        {
            get
            {
                // No cache check here: available memory changes, so each read asks the platform
                // again.
                availableMemory = GetAvailableMemory();
                return availableMemory;
            }
        }

        public double FreeStorage
        {
            get
            {
                freeStorage = GetFreeStorage();
                return freeStorage;
            }
        }

        public double ScreenDensity
        {
            get
            {
                if (!screenDensity.HasValue)
                {
                    screenDensity = GetScreenDensity();
                }

                return screenDensity.Value;
            }
        }

        public QSize<double> ScreenSize
        {
            get
            {
                // Queried on every read, because screen size can change with the device's state.
                screenSize = GetScreenSize();
                return screenSize;
            }
        }

        public bool IsTablet
        {
            get
            {
                if (!isTablet.HasValue)
                {
                    isTablet = GetIsTablet();
                }

                return isTablet.Value;
            }
        }

        public bool SupportsBluetooth
        {
            get
            {
                if (!supportsBluetooth.HasValue)
                {
                    supportsBluetooth = HasBluetooth();
                }

                return supportsBluetooth.Value;
            }
        }

        public bool SupportsNFC
        {
            get
            {
                if (!supportsNFC.HasValue)
                {
                    supportsNFC = HasNFC();
                }

                return supportsNFC.Value;
            }
        }

        public bool SupportsTelephony
        {
            get
            {
                if (!supportsTelephony.HasValue)
                {
                    supportsTelephony = HasTelephony();
                }

                return supportsTelephony.Value;
            }
        }

        public bool SupportsVibrate
        {
            get
            {
                if (!supportsVibrate.HasValue)
                {
                    supportsVibrate = HasVibrate();
                }

                return supportsVibrate.Value;
            }
        }

        public bool SupportsWiFi
        {
            get
            {
                if (!supportsWiFi.HasValue)
                {
                    supportsWiFi = HasWiFi();
                }

                return supportsWiFi.Value;
            }
        }

        public bool SupportsOpenGL
        {
            get
            {
                if (!supportsOpenGL.HasValue)
                {
                    supportsOpenGL = HasOpenGL();
                }

                return supportsOpenGL.Value;
            }
        }

        public QDeviceOrientation DefaultOrientation
        {
            get
            {
                if (!defaultOrientation.HasValue)
                {
                    defaultOrientation = GetDefaultOrientation();
                }

                return defaultOrientation.Value;
            }
        }

        public QDeviceOrientation CurrentOrientation
        {
            get
            {
                // Fresh on every read, unlike DefaultOrientation above, which is fetched once.
                currentOrientation = GetCurrentOrientation();
                return currentOrientation;
            }
        }

        public QDeviceRotation CurrentRotation
        {
            get
            {
                currentRotation = GetCurrentRotation();
                return currentRotation;
            }
        }

        public string DeviceInfo
        {
            get
            {
                // Rebuilt on each read. The first read triggers every lazy hook it depends on, and
                // every read queries the live values again.
                StringBuilder strBuilder = new StringBuilder();

                strBuilder.AppendLine("Device Name: " + DeviceName);
                strBuilder.AppendLine("OS Version: " + OSVersion);
                strBuilder.AppendLine("Tablet: " + IsTablet.ToString());
                strBuilder.AppendLine("Total Memory: " + TotalMemory);
                strBuilder.AppendLine("Available Memory: " + AvailableMemory);
                strBuilder.AppendLine("Free Storage: " + FreeStorage);
                strBuilder.AppendLine("Screen Size: " + ScreenSize.ToString());
                strBuilder.AppendLine("Screen Density: " + ScreenDensity);
                strBuilder.AppendLine("Bluetooth Support: " + SupportsBluetooth.ToString());
                strBuilder.AppendLine("NFC Support: " + SupportsNFC.ToString());
                strBuilder.AppendLine("Telephone Support: " + SupportsTelephony.ToString());
                strBuilder.AppendLine("WiFi Support: " + SupportsWiFi.ToString());
                strBuilder.AppendLine("OpenGL Support: " + SupportsOpenGL.ToString());
                strBuilder.AppendLine("Default Orientation: " + DefaultOrientation.ToString());
                strBuilder.AppendLine("Current Orientation: " + CurrentOrientation.ToString());
                strBuilder.AppendLine("Current Rotation With Respect to Default Orientation: " + CurrentRotation.ToString());

                return strBuilder.ToString();
            }
        }

        /// <summary>
        /// Asked on every read, because connectivity can change at any time.
        /// </summary>
        public bool IsNetworkAvailable => GetIsNetworkAvailable();

        public string OSName => GetOSName();

        public IEnumerable<string> OSLocales
        {
            get
            {
                // The hook may return null or an empty sequence; both cases get the fallback pair
                // below.
                var locales = GetOSLocales();

                // In Unity the LanguageCode is a throw exception, In Xamarin and UWP it returns an empty string
                // Also call it unknown is something is wrong
                if (locales == null || !locales.Any()) 
                    return new string[] { UnknownLocale, DefaultLocale };

                // The platform's own sequence is returned as is, not copied.
                return locales;
            }
        }

        public string ApplicationName => GetApplicationName();
        public string ApplicationVersion => GetApplicationVersion();

        public QNetworkConnection CurrentConnectionType => GetCurrentConnectionType();

        public string DeviceInfoString
        {
            get
            {
                // Built only once: after this block deviceInfoString is no longer null, so later
                // reads return the stored text.
                if (deviceInfoString == null)
                {
                    StringBuilder deviceinfo = new StringBuilder();
                    // If any getter throws, appending stops at that line. The lines already added
                    // stay in the text, "Unknown" is added after them, and the result is still
                    // cached.
                    try
                    {
                        deviceinfo.AppendLine("DEVICE INFO:");
                        deviceinfo.AppendLine("Device Brand: " + Manufacturer);
                        deviceinfo.AppendLine("Device Model: " + Model);

                        deviceinfo.AppendLine("Client Name: " + ApplicationName);
                        deviceinfo.AppendLine("Client Version: " + ApplicationVersion);

                        deviceinfo.AppendLine("OS Name: " + OSName);
                        deviceinfo.AppendLine("OS Version: " + OSVersion);
                        // Locales are joined with commas; with the fallback pair the line reads
                        // "OS Locales: ??-??,en-us".
                        deviceinfo.AppendLine("OS Locales: " + string.Join(",", OSLocales));
                    }
                    catch (Exception ex)
                    {
                        QLog.LogException(this, ex, QLogLevel.Warning);
                        deviceinfo.AppendLine("Unknown");
                    }

                    deviceInfoString = deviceinfo.ToString();
                }
                return deviceInfoString;
            }
        }

        #endregion

        /// <summary>
        /// Not a platform hook: the name comes from the shared CoreResources, so it is the same on
        /// every platform.
        /// </summary>
        protected string GetApplicationName() => CoreResources.AppName;
    }
}
