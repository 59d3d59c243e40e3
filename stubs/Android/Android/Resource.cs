// Stands in for Android.Resource of Xamarin's Mono.Android: the platform's own resource ids
// (android.R), with the values Android gives them.
namespace Android
{
    public sealed class Resource
    {
        /// <summary>
        /// Theme attributes.
        /// </summary>
        public sealed class Attribute
        {
            public const int ActionBarSize = 16843499;

            public const int ProgressBarStyleLarge = 16842874;
        }

        /// <summary>
        /// The platform's styles (window animations).
        /// </summary>
        public sealed class Style
        {
            public const int AnimationDialog = 16973826;

            public const int AnimationTranslucent = 16973827;
        }

        public sealed class Id
        {
            /// <summary>
            /// The action bar's home (up) button, as an options menu item.
            /// </summary>
            public const int Home = 16908332;

            /// <summary>
            /// The frame of a window that holds the view set with SetContentView.
            /// </summary>
            public const int Content = 16908290;

            public const int Title = 16908310;

            public const int Message = 16908299;

            /// <summary>
            /// The positive, negative and neutral buttons of an alert dialog.
            /// </summary>
            public const int Button1 = 16908313;

            public const int Button2 = 16908314;

            public const int Button3 = 16908315;
        }
    }
}
