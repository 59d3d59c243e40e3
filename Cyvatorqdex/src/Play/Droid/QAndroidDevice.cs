/*
 * Reports Android device facts and state to the QDevice base class through its protected Get and
 * Has overrides, and serves them from one lazily created instance. Most queries read the activity
 * in QAndroidContext.CurrentContext at call time, either directly or through the private Display,
 * ActivityManager, ConnectivityManager and PackageManager properties, so an activity must be set
 * when they run. Text queries fall back to "Not Available" when the platform value is empty.
 * Memory and storage are returned in gigabytes (bytes divided by 2^30), and screen size in
 * density-independent pixels. OpenGL counts as supported when the required GL ES version is at
 * least 2.0.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Collections.Concurrent;

using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// Q Android device, representing the Droid operating system
	/// </summary>
	public class QAndroidDevice : QDevice
	{
		#region Static

		/// <summary>
		/// Lazy&lt;T&gt; builds the instance on the first read of Instance and is thread-safe by
		/// default. Because the constructor is private, other code can only get this shared
		/// instance. Reading DeviceInfoString here runs that getter once while the instance is
		/// created.
		/// </summary>
		private static readonly Lazy<QAndroidDevice> instance = new Lazy<QAndroidDevice>(() => { 

			var result = new QAndroidDevice();
			var devInfoStr = result.DeviceInfoString;

			return result;
		});

		/// <summary>
		/// Shared instance
		/// </summary>
		public static new QAndroidDevice Instance
		{
			get
			{
				return instance.Value;
			}

		}

		#endregion
		#region Private

		//Provides access to display info
		private Android.Views.Display Display
		{
			get
			{
				return QAndroidContext.CurrentContext.WindowManager.DefaultDisplay;
			}

		}

		//Provides access to device memory
		private Android.App.ActivityManager ActivityManager
		{
			get
			{ 
				return (Android.App.ActivityManager)QAndroidContext.CurrentContext.ApplicationContext.GetSystemService(Context.ActivityService);
			}

		}

		//Provides access to network
		private Android.Net.ConnectivityManager ConnectivityManager
		{
			get
			{ 
				return (Android.Net.ConnectivityManager)QAndroidContext.CurrentContext.ApplicationContext.GetSystemService(Context.ConnectivityService);
			}

		}

		//Provides access to device packages
		private Android.Content.PM.PackageManager PackageManager
		{
			get
			{ 
				return QAndroidContext.CurrentContext.PackageManager;
			}

		}

		#endregion
		#region Constructor

		private QAndroidDevice() : base() { }

		#endregion
		#region Override

		//Get device name
		protected override string GetDeviceName()
		{
			var result = "Not Available";

			var model = Android.OS.Build.Model;
			if (!String.IsNullOrEmpty(model))
			{
				result = model;
			}

			return result;
		}

		protected override string GetDeviceId()
		{
			// Reads the ANDROID_ID secure setting through the activity's content resolver. A null
			// or empty result falls back to "Not Available", as the other text queries do.
			var result = Android.Provider.Settings.Secure.GetString(QAndroidContext.CurrentContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

			if (String.IsNullOrEmpty(result))
			{
				result = "Not Available";
			}

			return result;
		}

		//Get device OEM
		protected override string GetManufacturer()
		{
			//Be safe
			if (!String.IsNullOrEmpty(Android.OS.Build.Manufacturer))
			{
				// Upper-cases only the first character, so "samsung" becomes "Samsung". A
				// one-character name also works because Substring(1) returns an empty string.
				return char.ToUpper(Android.OS.Build.Manufacturer[0]) + Android.OS.Build.Manufacturer.Substring(1);
			}

			return "Not Available";
		}

		//Get device make and model
		protected override string GetModel()
		{
			//Be safe
			if (!String.IsNullOrEmpty(Android.OS.Build.Model))
			{
				return Android.OS.Build.Model;
			}

			return "Not Available";
		}

		//Get OS version
		protected override string GetOSVersion()
		{
			var result = "Not Available";

			var osVersion = Android.OS.Build.VERSION.Release;
			if (!String.IsNullOrEmpty(osVersion))
			{
				result = osVersion;
			}

			return result;
		}

		//Total memory
		protected override double GetTotalMemory()
		{
			var info = new Android.App.ActivityManager.MemoryInfo();
			// GetMemoryInfo fills the passed object in place. TotalMem is in bytes, so 4294967296
			// bytes becomes 4.0 GB.
			this.ActivityManager.GetMemoryInfo(info);

			//GB
			return info.TotalMem / Math.Pow(2, 30); 
		}

		//Available memory
		protected override double GetAvailableMemory()
		{
			var info = new Android.App.ActivityManager.MemoryInfo();
			this.ActivityManager.GetMemoryInfo(info);

			//GB
			return info.AvailMem / Math.Pow(2, 30); 
		}

		//Available storage
		protected override double GetFreeStorage()
		{
			// Measures the file system that holds the primary external storage directory.
			var statFs = new Android.OS.StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);

			//GB
			if ((int)Android.OS.Build.VERSION.SdkInt < 18)
			{
				// Below API 18 only the int block size and block count exist. Both are cast to
				// double before they are multiplied, so the product cannot overflow an int: a
				// block size of 4096 × 262144 blocks gives 1.0 GB.
				return ((double)statFs.BlockSize * (double)statFs.AvailableBlocks) / Math.Pow(2, 30); 
			}
             
			return statFs.AvailableBytes / Math.Pow(2, 30); 
		}

		//Get screen physical pixel density
		protected override double GetScreenDensity()
		{
			var metrics = new Android.Util.DisplayMetrics();
			this.Display.GetMetrics(metrics);
			return metrics.Density;
		}

		//Get screen size
		protected override QSize<double> GetScreenSize()
		{
			var size = new Android.Graphics.Point();
			// GetSize gives physical pixels, so each side is divided by the density: 1080 px at
			// density 2.625 gives about 411.4 dp.
			this.Display.GetSize(size);

			// size will be in physical pixels so need to get back to density independent pixels
			return new QSize<double>(size.X / this.GetScreenDensity(), size.Y / this.GetScreenDensity());
		}

		protected override bool GetIsTablet()
		{
			// Only the extra-large screen size bucket counts as a tablet, so large screens report
			// false.
			return ((QAndroidContext.CurrentContext.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) == ScreenLayout.SizeXlarge);
		}

		// device hardware features

		protected override bool HasBluetooth()
		{
			return this.PackageManager.HasSystemFeature(PackageManager.FeatureBluetooth);
		}

		protected override bool HasNFC()
		{
			return this.PackageManager.HasSystemFeature(PackageManager.FeatureNfc);
		}

		protected override bool HasTelephony()
		{
			return this.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony);
		}

		protected override bool HasVibrate()
		{
			var vibe = (Android.OS.Vibrator)QAndroidContext.CurrentContext.GetSystemService(Context.VibratorService);

			// Returns false both when the vibrator service is missing and when it reports no
			// hardware vibrator.
			return ((vibe != null) && vibe.HasVibrator);
		}

		protected override bool HasWiFi()
		{
			return this.PackageManager.HasSystemFeature(PackageManager.FeatureWifi);
		}

		// device state

		//Get whether network access is available
		protected override bool GetIsNetworkAvailable()
		{
			var active = this.ConnectivityManager.ActiveNetworkInfo;

			// Requires an active, connected network and a true QDnsResolver.CanResolveRepoDns, so
			// a connected device can still report no network.
			return ((active != null) && active.IsConnected && QDnsResolver.CanResolveRepoDns);
		}

		//Is OpenGL supported?
		protected override bool HasOpenGL()
		{
			//OpenGL ES 2.0
			return (this.ActivityManager.DeviceConfigurationInfo.ReqGlEsVersion >= 0x20000);
		}

		//Device orientation
		protected override QDeviceOrientation GetDefaultOrientation()
		{
			var currentOrientation = this.GetCurrentOrientation();
			var currentRotation = this.GetCurrentRotation();

			QDeviceOrientation defaultOrientation;

			// Infers the device's natural orientation. Landscape at 0° or 180°, or portrait at 90°
			// or 270°, means the device is naturally landscape; for example, Portrait with
			// Rotated90 gives Landscape. Every other combination gives Portrait.
			if ((currentOrientation == QDeviceOrientation.Landscape) && ((currentRotation == QDeviceRotation.Rotated0) || (currentRotation == QDeviceRotation.Rotated180)))
			{
				defaultOrientation = QDeviceOrientation.Landscape;
			}
			else if ((currentOrientation == QDeviceOrientation.Portrait) && ((currentRotation == QDeviceRotation.Rotated90) || (currentRotation == QDeviceRotation.Rotated270)))
			{
				defaultOrientation = QDeviceOrientation.Landscape;
			}
			else
			{
				defaultOrientation = QDeviceOrientation.Portrait;
			}

			return defaultOrientation;
		}

		//Current orientation
		protected override QDeviceOrientation GetCurrentOrientation()
		{
			var currentOrientation = QAndroidContext.CurrentContext.Resources.Configuration.Orientation;

			// Every configuration value other than Landscape, including square and undefined, is
			// reported as Portrait.
			if (currentOrientation == Android.Content.Res.Orientation.Landscape)
			{
				return QDeviceOrientation.Landscape;
			}
			else
			{
				return QDeviceOrientation.Portrait;
			}
		}

		//Current rotation
		protected override QDeviceRotation GetCurrentRotation()
		{
			// Starts at Rotated0, so a rotation value outside the four cases below still yields
			// Rotated0.
			var rotation = QDeviceRotation.Rotated0;

			var display = this.Display;
			switch (display.Rotation)
			{
				case SurfaceOrientation.Rotation0:
				rotation = QDeviceRotation.Rotated0;
				break;

				case SurfaceOrientation.Rotation90:
				rotation = QDeviceRotation.Rotated90;
				break;

				case SurfaceOrientation.Rotation180:
				rotation = QDeviceRotation.Rotated180;
				break;

				case SurfaceOrientation.Rotation270:
				rotation = QDeviceRotation.Rotated270;
				break;
			}

			return rotation;
		}

		//Get OS name
		protected override string GetOSName()
		{
			return ("Android");
		}

		//Get preferred language
		protected override IEnumerable<string> GetOSLocales()
		{
			var result = new List<string>();

			// API 24 and later expose a list with every preferred locale in order; older versions
			// expose only the single primary locale.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
			{
				var localeList = Resources.System.Configuration.Locales;

				var numLocales = localeList.Size();
				for (int i = 0; i < numLocales; i++)
				{
					var locale = localeList.Get(i);
					if (locale != null)
					{
						// Null entries are skipped, and tags are lower-cased, so "en-US" becomes
						// "en-us".
						result.Add(locale.ToLanguageTag().ToLower());
					}

				}

			}
			else
			{
				result.Add(Resources.System.Configuration.Locale.ToLanguageTag().ToLower());
			}

			return result;
		}

		protected override string GetApplicationVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		protected override QNetworkConnection GetCurrentConnectionType()
		{
			var connectivityManager = (Android.Net.ConnectivityManager)QAndroidContext.CurrentContext.GetSystemService(Context.ConnectivityService);

			// With no active network the result is Unknown.
			var activeConnection = connectivityManager.ActiveNetworkInfo;
			if (activeConnection == null)
			{
				return QNetworkConnection.Unknown;
			}
			else
			{
				var networkState = activeConnection.GetState();
				var networkType = activeConnection.Type;

				// Wi-Fi and Ethernet count only in the Connected state; a network that is still
				// connecting or disconnecting falls through to Unknown.
				if ((networkType == Android.Net.ConnectivityType.Wifi) && (networkState == Android.Net.NetworkInfo.State.Connected))
				{
					return QNetworkConnection.Wifi;
				}
				else if ((networkType == Android.Net.ConnectivityType.Ethernet) && (networkState == Android.Net.NetworkInfo.State.Connected))
				{
					return QNetworkConnection.Ethernet;
				}
				else if ((networkType == Android.Net.ConnectivityType.Mobile) || (networkType == Android.Net.ConnectivityType.Wimax))
				{
					// Mobile and WiMAX both map to Mobile, again only when the state is Connected.
					if (networkState == Android.Net.NetworkInfo.State.Connected)
					{
						return QNetworkConnection.Mobile;
					}
				}

				return QNetworkConnection.Unknown;
			}
		}

		#endregion

	}
}
