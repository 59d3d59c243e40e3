// Stands in for Android.Views.MotionEventActions of Xamarin's Mono.Android: the actions of a touch event,
// with Android's values (MotionEvent.ACTION_*).
namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Pointer2Down = 261,
        Pointer2Up = 262,
    }
}
