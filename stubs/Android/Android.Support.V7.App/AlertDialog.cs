// Stands in for Android.Support.V7.App.AlertDialog of the Xamarin Android support library
// (android.support.v7.app.AlertDialog): the support library's alert dialog, which looks and behaves as
// the platform's (Android.App.AlertDialog), whose view tree and buttons it has.
using Android.Content;
using Android.Runtime;

namespace Android.Support.V7.App
{
    [Register("android/support/v7/app/AlertDialog", DoNotGenerateAcw = true)]
    public class AlertDialog : Android.App.AlertDialog
    {
        protected AlertDialog(Context context)
            : base(context)
        {
        }

        [Register("android/support/v7/app/AlertDialog$Builder", DoNotGenerateAcw = true)]
        public new class Builder : Java.Lang.Object
        {
            readonly Context context;

            public Builder(Context context)
            {
                this.context = context;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(context);
            }
        }
    }
}
