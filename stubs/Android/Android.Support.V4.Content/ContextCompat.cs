// Stands in for Android.Support.V4.Content.ContextCompat of the Xamarin Android support library
// (android.support.v4.content.ContextCompat): a context's colours and permissions.
using System.Globalization;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// A colour resource of the app's values files, as an ARGB int.
        /// </summary>
        public static int GetColor(Context context, int id)
        {
            string value = ResourceTable.For(context).Value("color", id);
            if (value == null)
            {
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture));
            }
            return Color.ParseColor(value).ToArgb();
        }

        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permissions.Check(permission);
        }
    }
}
