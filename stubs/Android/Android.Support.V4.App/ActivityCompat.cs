// Stands in for Android.Support.V4.App.ActivityCompat of the Xamarin Android support library
// (android.support.v4.app.ActivityCompat): asking for runtime permissions. The stand-in device grants a
// permission that the app's manifest declares (the answer a user gives by allowing it) and denies any
// other; the activity hears the answer on the UI loop, in OnRequestPermissionsResult.
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Permission[] results = permissions.Select(permission => Permissions.Request(permission)).ToArray();
            Looper.MainLooper.Enqueue(() => activity.OnRequestPermissionsResult(requestCode, permissions, results), 0);
        }

        [Register("android/support/v4/app/ActivityCompat$OnRequestPermissionsResultCallback", DoNotGenerateAcw = true)]
        public interface IOnRequestPermissionsResultCallback : IJavaObject
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }
    }
}
