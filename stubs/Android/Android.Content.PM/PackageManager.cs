// Stands in for Android.Content.PM.PackageManager and its companions of Xamarin's Mono.Android
// (android.content.pm): what the device knows of installed apps and of its own hardware. The stand-in
// device has the app itself installed and nothing else, and none of the optional hardware (Bluetooth,
// NFC, telephony, Wi-Fi radio) that the app asks about.
using System;
using System.Collections.Generic;
using Android.Host;
using Android.Runtime;

namespace Android.Content.PM
{
    [Register("android/content/pm/PackageManager", DoNotGenerateAcw = true)]
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetooth = "android.hardware.bluetooth";
        public const string FeatureNfc = "android.hardware.nfc";
        public const string FeatureTelephony = "android.hardware.telephony";
        public const string FeatureWifi = "android.hardware.wifi";

        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>
        /// The system features of the stand-in device.
        /// </summary>
        static readonly HashSet<string> systemFeatures = new HashSet<string>();

        PackageManager()
        {
        }

        public bool HasSystemFeature(string name)
        {
            return systemFeatures.Contains(name);
        }

        /// <summary>
        /// The package of an installed app; an app that is not installed throws
        /// NameNotFoundException.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Device.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo(packageName);
        }

        /// <summary>
        /// android.content.pm.PackageManager.NameNotFoundException.
        /// </summary>
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }

    [Register("android/content/pm/PackageInfo", DoNotGenerateAcw = true)]
    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName)
        {
            PackageName = packageName;
        }

        internal string PackageName { get; }
    }

    /// <summary>
    /// What GetPackageInfo reports, with Android's values (PackageManager.GET_*).
    /// </summary>
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
    }

    /// <summary>
    /// Whether the app holds a permission, with Android's values (PackageManager.PERMISSION_*).
    /// </summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Register("android/content/pm/ConfigurationInfo", DoNotGenerateAcw = true)]
    public class ConfigurationInfo : Java.Lang.Object
    {
        /// <summary>
        /// The OpenGL ES version the device supports (major in the upper 16 bits): 2.0, which the
        /// stand-in's GL layer keeps state for.
        /// </summary>
        public int ReqGlEsVersion
        {
            get { return 0x20000; }
        }
    }
}
