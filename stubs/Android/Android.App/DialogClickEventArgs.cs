// Stands in for Android.App.DialogClickEventArgs of Xamarin's Mono.Android: which button of an alert
// dialog was pressed (a DialogButtonType value).
using System;

namespace Android.App
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}
