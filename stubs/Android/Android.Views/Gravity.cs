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
            int left;
            int right;
            int top;
            int bottom;
            ApplyAxis(horizontal, w, container.Left, container.Right, out left, out right);
            ApplyAxis(vertical, h, container.Top, container.Bottom, out top, out bottom);
            outRect.Left = left;
            outRect.Right = right;
            outRect.Top = top;
            outRect.Bottom = bottom;
        }

        /// <summary>
        /// Places an object of the size between the container's start and end edges on one axis by the
        /// axis's gravity bits: centred, pulled to the start or the end, or (pulled both ways) filling it.
        /// </summary>
        static void ApplyAxis(int axisGravity, int size, int containerStart, int containerEnd, out int start, out int end)
        {
            switch (axisGravity & (AxisPullBefore | AxisPullAfter))
            {
                case 0:
                    start = containerStart + ((containerEnd - containerStart - size) / 2);
                    end = start + size;
                    break;
                case AxisPullBefore:
                    start = containerStart;
                    end = start + size;
                    break;
                case AxisPullAfter:
                    end = containerEnd;
                    start = end - size;
                    break;
                default:
                    start = containerStart;
                    end = containerEnd;
                    break;
            }
        }
    }
}
