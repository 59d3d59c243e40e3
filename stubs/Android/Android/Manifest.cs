// Stands in for Android.Manifest of Xamarin's Mono.Android (android.Manifest): the names of the
// permissions an app asks for.
namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}
