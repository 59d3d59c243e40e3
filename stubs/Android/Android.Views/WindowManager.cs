// Stands in for the window manager of Xamarin's Mono.Android (android.view.WindowManager):
// IWindowManager, its layout parameters (WindowManagerLayoutParams) and flags (WindowManagerFlags), and
// the window features an activity asks for (WindowFeatures), with Android's values. The stand-in's one
// display is Display.Default; updating a window's layout keeps the parameters on its view.
using System;
using Android.Runtime;

namespace Android.Views
{
    [Register("android/view/WindowManager")]
    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }

        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
    }

    /// <summary>
    /// The window manager that Context.WindowManager and GetSystemService("window") give.
    /// </summary>
    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();

        WindowManagerImpl()
        {
        }

        public Display DefaultDisplay
        {
            get { return Display.Default; }
        }

        public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params)
        {
            if (!(@params is WindowManagerLayoutParams))
            {
                throw new ArgumentException("Params must be WindowManager.LayoutParams");
            }
            view.LayoutParameters = @params;
        }
    }

    [Register("android/view/WindowManager$LayoutParams", DoNotGenerateAcw = true)]
    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams()
            : base(MatchParent, MatchParent)
        {
        }

        public int X { get; set; }

        public int Y { get; set; }

        public float DimAmount { get; set; }

        public WindowManagerFlags Flags { get; set; }

        public GravityFlags Gravity { get; set; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2,
        TranslucentStatus = 67108864,
        DrawsSystemBarBackgrounds = -2147483648,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
        Progress = 2,
        IndeterminateProgress = 5,
    }
}
