// Stands in for Android.Text.TextChangedEventArgs of Xamarin's Mono.Android: the TextChanged event of a
// TextView, with the view's new text.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text)
        {
            Text = text;
        }

        /// <summary>
        /// The whole new text (its ToString() gives it as a string).
        /// </summary>
        public IEnumerable<char> Text { get; }
    }
}
