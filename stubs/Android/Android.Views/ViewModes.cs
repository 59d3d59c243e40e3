// Stands in for the view modes of Xamarin's Mono.Android that a View keeps (TextAlignment,
// OverScrollMode, ScrollbarStyles, StatusBarVisibility, SystemUiFlags, LayerType), with Android's values
// (View.TEXT_ALIGNMENT_*, OVER_SCROLL_*, SCROLLBARS_*, SYSTEM_UI_FLAG_*, LAYER_TYPE_*).
using System;

namespace Android.Views
{
    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6,
    }

    public enum OverScrollMode
    {
        Always = 0,
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0,
        OutsideOverlay = 33554432,
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 8192,
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
    }
}
