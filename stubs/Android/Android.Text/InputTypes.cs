// Stands in for Android.Text.InputTypes of Xamarin's Mono.Android: what kind of text an editor takes,
// with Android's values (InputType.TYPE_*).
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationFilter = 176,
        TextFlagAutoCorrect = 32768,
        TextFlagAutoComplete = 65536,
        TextFlagMultiLine = 131072,
        TextFlagNoSuggestions = 524288,
    }
}
