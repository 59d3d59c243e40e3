// Stands in for Android.Views.Gravity and Android.Views.GravityFlags of Xamarin's Mono.Android
// (android.view.Gravity): where an object sits in a larger one, with Android's values, and Apply, which
// places it as Android does.
using System;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
    }

    [Register("android/view/Gravity", DoNotGenerateAcw = true)]
    public class Gravity : Java.Lang.Object
    {
        // Android's bits of one axis: AXIS_SPECIFIED, AXIS_PULL_BEFORE, AXIS_PULL_AFTER, shifted
        // by 0 for the horizontal axis and by 4 for the vertical one.
        const int AxisSpecified = 0x0001;
        const int AxisPullBefore = 0x0002;
        const int AxisPullAfter = 0x0004;
        const int AxisXShift = 0;
        const int AxisYShift = 4;

        /// <summary>
        /// Places an object of w by h in the container by the gravity; outRect gets its frame.
        /// </summary>
        public static void Apply(GravityFlags gravity, int w, int h, Rect container, Rect outRect)
        {
            int horizontal = ((int) gravity >> AxisXShift) & (AxisSpecified | AxisPullBefore | AxisPullAfter);
            int vertical = ((int) gravity >> AxisYShift) & (AxisSpecified | AxisPullBefore | AxisPullAfter);
            switch (horizontal & (AxisPullBefore | AxisPullAfter))
            {
                case 0:
                    outRect.Left = container.Left + ((container.Right - container.Left - w) / 2);
                    outRect.Right = outRect.Left + w;
                    break;
                case AxisPullBefore:
                    outRect.Left = container.Left;
                    outRect.Right = outRect.Left + w;
                    break;
                case AxisPullAfter:
                    outRect.Right = container.Right;
                    outRect.Left = outRect.Right - w;
                    break;
                default:
                    outRect.Left = container.Left;
                    outRect.Right = container.Right;
                    break;
            }
            switch (vertical & (AxisPullBefore | AxisPullAfter))
            {
                case 0:
                    outRect.Top = container.Top + ((container.Bottom - container.Top - h) / 2);
                    outRect.Bottom = outRect.Top + h;
                    break;
                case AxisPullBefore:
                    outRect.Top = container.Top;
                    outRect.Bottom = outRect.Top + h;
                    break;
                case AxisPullAfter:
                    outRect.Bottom = container.Bottom;
                    outRect.Top = outRect.Bottom - h;
                    break;
                default:
                    outRect.Top = container.Top;
                    outRect.Bottom = container.Bottom;
                    break;
            }
        }
    }
}
