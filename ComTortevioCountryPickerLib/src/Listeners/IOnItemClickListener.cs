/*
 * Connects the Java item-click listener, a single onItemClicked(Country) callback, to .NET in both
 * directions. Java objects implementing it are wrapped by the Invoker, which sends managed calls
 * through JNI on a lazily looked-up method id and receives Java calls in its static n_ method. The
 * Implementor is a Java object that turns an incoming click into an ItemClickEventArgs raised on
 * its single EventHandler. ItemClickListener in the same namespace does the same with an Action
 * instead of an event.
 */
using System;
using Android.Runtime;

namespace Com.Tortevio.CountryPickerLib.Listeners
{
    [Register ("com/tortevio/countrypicker/listeners/OnItemClickListener", "", "Com.Tortevio.CountryPickerLib.Listeners.IOnItemClickListenerInvoker")]
    public interface IOnItemClickListener : IJavaObject, IDisposable
    {
        /// <summary>
        /// JNI signature: one com.tortevio.countrypicker.Country argument, void return; the
        /// connector string names the method that supplies the incoming-call delegate.
        /// </summary>
        [Register ("onItemClicked", "(Lcom/tortevio/countrypicker/Country;)V", "GetOnItemClicked_Lcom_tortevio_countrypicker_Country_Handler:Com.Tortevio.CountryPickerLib.Listeners.IOnItemClickListenerInvoker, CountryPicker")]
        void OnItemClicked (global::Com.Tortevio.CountryPickerLib.Country country);
    }

    /// <summary>
    /// Only wraps Java objects that already implement the interface, so no Java wrapper class is
    /// built for it (DoNotGenerateAcw).
    /// </summary>
    [global::Android.Runtime.Register ("com/tortevio/countrypicker/listeners/OnItemClickListener", DoNotGenerateAcw=true)]
    internal class IOnItemClickListenerInvoker : global::Java.Lang.Object, IOnItemClickListener {

        static IntPtr java_class_ref {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        IntPtr class_ref;

        public static IOnItemClickListener GetObject (IntPtr handle, JniHandleOwnership transfer)
        {
            return global::Java.Lang.Object.GetObject<IOnItemClickListener> (handle, transfer);
        }

        /// <summary>
        /// Throws InvalidCastException naming both types when the handle's object does not
        /// implement the Java interface; it runs before the base constructor keeps the handle.
        /// </summary>
        static IntPtr Validate (IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
                        JNIEnv.GetClassNameFromInstance (handle), "com.tortevio.countrypicker.listeners.OnItemClickListener"));
            return handle;
        }

        /// <summary>
        /// Zeroing class_ref after deleting it makes a second Dispose skip the delete.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (this.class_ref != IntPtr.Zero)
                JNIEnv.DeleteGlobalRef (this.class_ref);
            this.class_ref = IntPtr.Zero;
            base.Dispose (disposing);
        }

        public IOnItemClickListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
        {
            // The local class reference is only valid in this JNI frame, so a global copy is kept
            // for later GetMethodID calls and the local one is released.
            IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
            this.class_ref = JNIEnv.NewGlobalRef (local_ref);
            JNIEnv.DeleteLocalRef (local_ref);
        }

        static Delegate cb_onItemClicked_Lcom_tortevio_countrypicker_Country_;
#pragma warning disable 0169
        /// <summary>
        /// Creates the native-callback delegate on first use and caches it statically; the cast
        /// fixes its shape as (env, this, country).
        /// </summary>
        static Delegate GetOnItemClicked_Lcom_tortevio_countrypicker_Country_Handler ()
        {
            if (cb_onItemClicked_Lcom_tortevio_countrypicker_Country_ == null)
                cb_onItemClicked_Lcom_tortevio_countrypicker_Country_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>) n_OnItemClicked_Lcom_tortevio_countrypicker_Country_);
            return cb_onItemClicked_Lcom_tortevio_countrypicker_Country_;
        }

        /// <summary>
        /// Called from Java: looks up the managed listener and Country peer without taking over the
        /// references, then forwards the click.
        /// </summary>
        static void n_OnItemClicked_Lcom_tortevio_countrypicker_Country_ (IntPtr jnienv, IntPtr native__this, IntPtr native_country)
        {
            var __this = global::Java.Lang.Object.GetObject<IOnItemClickListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Com.Tortevio.CountryPickerLib.Country country = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.Country> (native_country, JniHandleOwnership.DoNotTransfer);
            __this.OnItemClicked (country);
        }
#pragma warning restore 0169

        IntPtr id_onItemClicked_Lcom_tortevio_countrypicker_Country_;
        public unsafe void OnItemClicked (global::Com.Tortevio.CountryPickerLib.Country country)
        {
            // Zero means the method id is not yet cached; it is resolved against the object's own
            // class, and a null country is passed to Java as a null reference.
            if (id_onItemClicked_Lcom_tortevio_countrypicker_Country_ == IntPtr.Zero)
                id_onItemClicked_Lcom_tortevio_countrypicker_Country_ = JNIEnv.GetMethodID (class_ref, "onItemClicked", "(Lcom/tortevio/countrypicker/Country;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (country == null ? IntPtr.Zero : ((global::Java.Lang.Object) country).Handle);
            JNIEnv.CallVoidMethod (Handle, id_onItemClicked_Lcom_tortevio_countrypicker_Country_, __args);
        }

        internal static readonly Java.Interop.JniPeerMembers _members = new Java.Interop.JniPeerMembers ("com/tortevio/countrypicker/listeners/OnItemClickListener", typeof (IOnItemClickListenerInvoker));
    }

    /// <summary>
    /// Event data carrying the clicked Country, which may be null.
    /// </summary>
    public class ItemClickEventArgs : global::System.EventArgs
    {
        public ItemClickEventArgs (global::Com.Tortevio.CountryPickerLib.Country country)
        {
            this.country = country;
        }

        global::Com.Tortevio.CountryPickerLib.Country country;
        public global::Com.Tortevio.CountryPickerLib.Country Country {
            get { return country; }
        }
    }

    [global::Android.Runtime.Register ("mono/com/tortevio/countrypicker/listeners/OnItemClickListenerImplementor")]
    internal sealed class IOnItemClickListenerImplementor : global::Java.Lang.Object, IOnItemClickListener {

        object sender;

        /// <summary>
        /// The Java object is started, bound to this peer via TransferLocalRef, then finished;
        /// sender becomes the first argument of every handler call.
        /// </summary>
        public IOnItemClickListenerImplementor (object sender)
            : base (
                global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/tortevio/countrypicker/listeners/OnItemClickListenerImplementor", "()V"),
                JniHandleOwnership.TransferLocalRef)
        {
            global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
            this.sender = sender;
        }

#pragma warning disable 0649
        public EventHandler<ItemClickEventArgs> Handler;
#pragma warning restore 0649

        public void OnItemClicked (global::Com.Tortevio.CountryPickerLib.Country country)
        {
            // Copying the field first avoids a NullReferenceException if the handler is cleared
            // concurrently; without a handler the click is dropped.
            var __h = Handler;
            if (__h != null)
                __h (sender, new ItemClickEventArgs (country));
        }
        /// <summary>
        /// Reports whether no handler is attached.
        /// </summary>
        internal static bool __IsEmpty (IOnItemClickListenerImplementor value)
        {
            return value.Handler == null;
        }
    }
}
