// Stands in for Java.Lang.Runnable of Xamarin's Mono.Android: a java.lang.Runnable that runs an Action.
using System;
using Android.Runtime;

namespace Java.Lang
{
    [Register("mono/java/lang/Runnable")]
    public sealed class Runnable : Object, IRunnable
    {
        readonly Action handler;

        public Runnable(Action handler)
        {
            this.handler = handler;
        }

        public void Run()
        {
            if (handler != null)
            {
                handler();
            }
        }
    }
}
