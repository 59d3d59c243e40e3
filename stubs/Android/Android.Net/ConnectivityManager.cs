// Stands in for Android.Net.ConnectivityManager, NetworkInfo and ConnectivityType of Xamarin's
// Mono.Android (android.net): the device's network connection. The stand-in device is on the host
// machine's network: over Wi-Fi when the machine has a wireless interface up, else over Ethernet (any
// interface up, the loopback one included, through which a server on the same machine is reached).
using System.Linq;
using System.Net.NetworkInformation;
using Android.Runtime;

namespace Android.Net
{
    [Register("android/net/ConnectivityManager", DoNotGenerateAcw = true)]
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager()
        {
        }

        /// <summary>
        /// The connection in use, or null when the device has none.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                NetworkInterface[] up = NetworkInterface.GetAllNetworkInterfaces().Where(i => i.OperationalStatus == OperationalStatus.Up).ToArray();
                if (up.Length == 0)
                {
                    return null;
                }
                bool wireless = up.Any(i => i.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
                return new NetworkInfo(wireless ? ConnectivityType.Wifi : ConnectivityType.Ethernet);
            }
        }
    }

    [Register("android/net/NetworkInfo", DoNotGenerateAcw = true)]
    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public ConnectivityType Type { get; }

        /// <summary>
        /// An active network is a connected one.
        /// </summary>
        public bool IsConnected
        {
            get { return true; }
        }

        public State GetState()
        {
            return State.Connected;
        }

        /// <summary>
        /// The states of a connection; the stand-in only reports the connected one.
        /// </summary>
        public enum State
        {
            Connected = 1,
        }
    }

    /// <summary>
    /// The kinds of connection, with Android's values (ConnectivityManager.TYPE_*).
    /// </summary>
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Wimax = 6,
        Ethernet = 9,
    }
}
