// Stands in for Android.Text.AfterTextChangedEventArgs of Xamarin's Mono.Android: the AfterTextChanged
// event of a TextView.
using System;

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}
