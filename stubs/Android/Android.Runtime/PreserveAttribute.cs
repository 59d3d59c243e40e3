// Stands in for Android.Runtime.PreserveAttribute of Xamarin's Mono.Android: tells the linker to keep a
// type (with AllMembers, all its members) that only reflection reaches. Nothing is linked here; the
// attribute is kept as a mark.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}
