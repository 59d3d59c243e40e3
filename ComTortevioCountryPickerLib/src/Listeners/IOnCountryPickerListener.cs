/*
 * Connects the Java country-selection listener, a single onSelectCountry(Country) callback, to
 * .NET. The Invoker wraps Java objects that implement it: managed calls to OnSelectCountry go out
 * through JNI on a cached method id, and Java calls come in through the static n_ method, which
 * forwards to the managed implementation. The Implementor is a Java object backed by one
 * EventHandler, which it raises with a CountryPickerEventArgs when Java reports a selection.
 * CountryPickerListener in the same namespace offers an Action-based alternative.
 */
using System;
using Android.Runtime;

namespace Com.Tortevio.CountryPickerLib.Listeners
{
    [Register ("com/tortevio/countrypicker/listeners/OnCountryPickerListener", "", "Com.Tortevio.CountryPickerLib.Listeners.IOnCountryPickerListenerInvoker")]
    public interface IOnCountryPickerListener : IJavaObject, IDisposable
    {
        /// <summary>
        /// The JNI signature takes one com.tortevio.countrypicker.Country and returns void; the
        /// connector names the Invoker method that supplies the native callback delegate.
        /// </summary>
        [Register ("onSelectCountry", "(Lcom/tortevio/countrypicker/Country;)V", "GetOnSelectCountry_Lcom_tortevio_countrypicker_Country_Handler:Com.Tortevio.CountryPickerLib.Listeners.IOnCountryPickerListenerInvoker, CountryPicker")]
        void OnSelectCountry (global::Com.Tortevio.CountryPickerLib.Country country);
    }

    /// <summary>
    /// Wraps an existing Java listener; DoNotGenerateAcw keeps a Java wrapper class from being
    /// built for it.
    /// </summary>
    [global::Android.Runtime.Register ("com/tortevio/countrypicker/listeners/OnCountryPickerListener", DoNotGenerateAcw=true)]
    internal class IOnCountryPickerListenerInvoker : global::Java.Lang.Object, IOnCountryPickerListener {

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

        public static IOnCountryPickerListener GetObject (IntPtr handle, JniHandleOwnership transfer)
        {
            return global::Java.Lang.Object.GetObject<IOnCountryPickerListener> (handle, transfer);
        }

        /// <summary>
        /// Rejects handles whose object is not an instance of the Java interface, throwing
        /// InvalidCastException before the base constructor keeps the handle.
        /// </summary>
        static IntPtr Validate (IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
                        JNIEnv.GetClassNameFromInstance (handle), "com.tortevio.countrypicker.listeners.OnCountryPickerListener"));
            return handle;
        }

        /// <summary>
        /// Frees the class global reference and zeroes it so a repeated Dispose skips the delete.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (this.class_ref != IntPtr.Zero)
                JNIEnv.DeleteGlobalRef (this.class_ref);
            this.class_ref = IntPtr.Zero;
            base.Dispose (disposing);
        }

        public IOnCountryPickerListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
        {
            // Promotes the frame-bound local class reference to a global one so method lookups
            // work on later JNI calls, then frees the local one.
            IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
            this.class_ref = JNIEnv.NewGlobalRef (local_ref);
            JNIEnv.DeleteLocalRef (local_ref);
        }

        static Delegate cb_onSelectCountry_Lcom_tortevio_countrypicker_Country_;
#pragma warning disable 0169
        /// <summary>
        /// Lazily builds and caches the delegate that Java uses to call into .NET; reached only
        /// through the Register connector string.
        /// </summary>
        static Delegate GetOnSelectCountry_Lcom_tortevio_countrypicker_Country_Handler ()
        {
            if (cb_onSelectCountry_Lcom_tortevio_countrypicker_Country_ == null)
                cb_onSelectCountry_Lcom_tortevio_countrypicker_Country_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>) n_OnSelectCountry_Lcom_tortevio_countrypicker_Country_);
            return cb_onSelectCountry_Lcom_tortevio_countrypicker_Country_;
        }

        /// <summary>
        /// Resolves the managed listener and the Country peer without taking ownership of the JNI
        /// references, then forwards the selection.
        /// </summary>
        static void n_OnSelectCountry_Lcom_tortevio_countrypicker_Country_ (IntPtr jnienv, IntPtr native__this, IntPtr native_country)
        {
            var __this = global::Java.Lang.Object.GetObject<IOnCountryPickerListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Com.Tortevio.CountryPickerLib.Country country = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.Country> (native_country, JniHandleOwnership.DoNotTransfer);
            __this.OnSelectCountry (country);
        }
#pragma warning restore 0169

        IntPtr id_onSelectCountry_Lcom_tortevio_countrypicker_Country_;
        public unsafe void OnSelectCountry (global::Com.Tortevio.CountryPickerLib.Country country)
        {
            // Looked up once per instance against the object's own class; a null country goes to
            // Java as a null reference.
            if (id_onSelectCountry_Lcom_tortevio_countrypicker_Country_ == IntPtr.Zero)
                id_onSelectCountry_Lcom_tortevio_countrypicker_Country_ = JNIEnv.GetMethodID (class_ref, "onSelectCountry", "(Lcom/tortevio/countrypicker/Country;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (country == null ? IntPtr.Zero : ((global::Java.Lang.Object) country).Handle);
            JNIEnv.CallVoidMethod (Handle, id_onSelectCountry_Lcom_tortevio_countrypicker_Country_, __args);
        }

        internal static readonly Java.Interop.JniPeerMembers _members = new Java.Interop.JniPeerMembers ("com/tortevio/countrypicker/listeners/OnCountryPickerListener", typeof (IOnCountryPickerListenerInvoker));
    }

    /// <summary>
    /// Event data carrying the selected Country, which may be null.
    /// </summary>
    public class CountryPickerEventArgs : global::System.EventArgs
    {
        public CountryPickerEventArgs (global::Com.Tortevio.CountryPickerLib.Country country)
        {
            this.country = country;
        }

        global::Com.Tortevio.CountryPickerLib.Country country;
        public global::Com.Tortevio.CountryPickerLib.Country Country {
            get { return country; }
        }
    }

    [global::Android.Runtime.Register ("mono/com/tortevio/countrypicker/listeners/OnCountryPickerListenerImplementor")]
    internal sealed class IOnCountryPickerListenerImplementor : global::Java.Lang.Object, IOnCountryPickerListener {

        object sender;

        /// <summary>
        /// Creates the backing Java object in two steps, binding this peer to its handle in
        /// between; sender is what the handler later receives as its first argument.
        /// </summary>
        public IOnCountryPickerListenerImplementor (object sender)
            : base (
                global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/tortevio/countrypicker/listeners/OnCountryPickerListenerImplementor", "()V"),
                JniHandleOwnership.TransferLocalRef)
        {
            global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
            this.sender = sender;
        }

#pragma warning disable 0649
        public EventHandler<CountryPickerEventArgs> Handler;
#pragma warning restore 0649

        public void OnSelectCountry (global::Com.Tortevio.CountryPickerLib.Country country)
        {
            // The local copy guards against the handler being cleared between the check and the
            // call; with no handler the selection is ignored.
            var __h = Handler;
            if (__h != null)
                __h (sender, new CountryPickerEventArgs (country));
        }
        /// <summary>
        /// True when no handler is attached.
        /// </summary>
        internal static bool __IsEmpty (IOnCountryPickerListenerImplementor value)
        {
            return value.Handler == null;
        }
    }
}
