/*
 * Declares read-only device facts: identity, OS and locales, memory and storage, screen, support
 * flags, network, and the application's name and version. Every member is a getter. Memory,
 * storage and density are doubles with no unit given here. Rotation uses QDeviceRotation, whose
 * values are 0, 90, 180 and 270.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    public interface IQDevice
    {
        string DeviceName { get; }

        string DeviceId { get; }

        string Manufacturer { get; }

        string Model { get; }

        string OSVersion { get; }

        string OSName { get; }

        IEnumerable<string> OSLocales { get; }

        double TotalMemory { get; }

        double AvailableMemory { get; }

        double FreeStorage { get; }

        double ScreenDensity { get; }

        QSize<double> ScreenSize { get; }

        bool IsTablet { get; }

        bool SupportsBluetooth { get; }

        bool SupportsNFC { get; }

        bool SupportsTelephony { get; }

        bool SupportsVibrate { get; }

        bool SupportsWiFi { get; }

        bool SupportsOpenGL { get; }

        QDeviceOrientation DefaultOrientation { get; }

        QDeviceOrientation CurrentOrientation { get; }

        QDeviceRotation CurrentRotation { get; }

        string DeviceInfo { get; }

        bool IsNetworkAvailable { get; }

        string ApplicationName { get; }

        string ApplicationVersion { get; }

        QNetworkConnection CurrentConnectionType { get; }

        string DeviceInfoString { get; }
    }
}
