// Stands in for Android.Util.IAttributeSet of Xamarin's Mono.Android: the attributes of a view element in
// a layout file, handed to a view's (Context, IAttributeSet) constructor.
using Android.Runtime;

namespace Android.Util
{
    [Register("android/util/AttributeSet")]
    public interface IAttributeSet : IJavaObject
    {
    }
}
