// Stands in for Android.Content.DialogClickEventArgs of Xamarin's Mono.Android: which button of an alert
// dialog was pressed (a DialogButtonType value).
using System;

namespace Android.Content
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
