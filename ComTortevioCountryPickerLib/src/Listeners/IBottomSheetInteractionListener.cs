/*
 * Connects a Java bottom-sheet listener interface with four callbacks (initiateUi, setCustomStyle,
 * setSearchEditText, setupRecyclerView) to .NET. The interface's Register attributes point the
 * runtime at the Invoker. The Invoker wraps a Java object that already implements the listener:
 * managed calls go out through JNI on cached method ids, and its static n_ methods receive calls
 * from Java and forward them to the managed implementation. The Implementor works the other way:
 * it is a Java object backed by .NET delegate fields, so C# handlers can serve as the listener,
 * and a callback raises its handler, if set, with the view.
 */
using System;
using Android.Runtime;
using Android.Views;
using Com.Tortevio.CountryPickerLib.Listeners;

namespace Com.Tortevio.CountryPickerLib.Listeners
{
    /// <summary>
    /// Maps this interface to its Java name and names the Invoker as the managed type used to wrap
    /// Java instances of it.
    /// </summary>
    [Register ("com/tortevio/countrypicker/listeners/BottomSheetInteractionListener", "", "Com.Tortevio.CountryPickerLib.Listeners.IBottomSheetInteractionListenerInvoker")]
    public interface IBottomSheetInteractionListener : IJavaObject, IDisposable
    {
        /// <summary>
        /// Gives the Java method name, its JNI signature (one View argument, void return) and the
        /// connector method plus assembly that the runtime asks for the native callback delegate.
        /// </summary>
        [Register ("initiateUi", "(Landroid/view/View;)V", "GetInitiateUi_Landroid_view_View_Handler:Com.Tortevio.CountryPickerLib.Listeners.IBottomSheetInteractionListenerInvoker, CountryPicker")]
        void InitiateUi (global::Android.Views.View view);

        [Register ("setCustomStyle", "(Landroid/view/View;)V", "GetSetCustomStyle_Landroid_view_View_Handler:Com.Tortevio.CountryPickerLib.Listeners.IBottomSheetInteractionListenerInvoker, CountryPicker")]
        void SetCustomStyle (global::Android.Views.View view);

        /// <summary>
        /// The ()V signature and the parameterless connector GetSetSearchEditTextHandler have to
        /// match the Java method, which takes no arguments.
        /// </summary>
        [Register ("setSearchEditText", "()V", "GetSetSearchEditTextHandler:Com.Tortevio.CountryPickerLib.Listeners.IBottomSheetInteractionListenerInvoker, CountryPicker")]
        void SetSearchEditText ();

        [Register ("setupRecyclerView", "(Landroid/view/View;)V", "GetSetupRecyclerView_Landroid_view_View_Handler:Com.Tortevio.CountryPickerLib.Listeners.IBottomSheetInteractionListenerInvoker, CountryPicker")]
        void SetupRecyclerView (global::Android.Views.View view);
    }

    /// <summary>
    /// DoNotGenerateAcw stops a Java wrapper class from being built for this type, because it only
    /// wraps Java objects that already implement the interface.
    /// </summary>
    [global::Android.Runtime.Register ("com/tortevio/countrypicker/listeners/BottomSheetInteractionListener", DoNotGenerateAcw=true)]
    internal class IBottomSheetInteractionListenerInvoker : global::Java.Lang.Object, IBottomSheetInteractionListener {

        /// <summary>
        /// Java class of the interface itself, resolved through _members; Validate tests incoming
        /// handles against it.
        /// </summary>
        static IntPtr java_class_ref {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        /// <summary>
        /// Tells the Java.Lang.Object base which Java class this peer stands for; here that is the
        /// wrapped object's own runtime class, held in class_ref.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Global reference to the wrapped object's concrete Java class. Method ids are looked up
        /// against it, and Dispose releases it.
        /// </summary>
        IntPtr class_ref;

        /// <summary>
        /// Resolves a Java handle to its IBottomSheetInteractionListener peer via
        /// Java.Lang.Object.GetObject; transfer decides whether the caller's reference is handed
        /// over.
        /// </summary>
        public static IBottomSheetInteractionListener GetObject (IntPtr handle, JniHandleOwnership transfer)
        {
            return global::Java.Lang.Object.GetObject<IBottomSheetInteractionListener> (handle, transfer);
        }

        /// <summary>
        /// Runs before the base constructor keeps the handle, so wrapping an object that does not
        /// implement the Java interface fails with an InvalidCastException naming both types.
        /// </summary>
        static IntPtr Validate (IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
                        JNIEnv.GetClassNameFromInstance (handle), "com.tortevio.countrypicker.listeners.BottomSheetInteractionListener"));
            return handle;
        }

        /// <summary>
        /// Deletes the class global reference and zeroes the field so a second Dispose does not
        /// delete it again, then lets the base release the object handle.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (this.class_ref != IntPtr.Zero)
                JNIEnv.DeleteGlobalRef (this.class_ref);
            this.class_ref = IntPtr.Zero;
            base.Dispose (disposing);
        }

        public IBottomSheetInteractionListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
        {
            // GetObjectClass returns a local reference that is valid only in the current JNI
            // frame. It is promoted to a global reference that outlives this call, and the local
            // reference is freed at once.
            IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
            this.class_ref = JNIEnv.NewGlobalRef (local_ref);
            JNIEnv.DeleteLocalRef (local_ref);
        }

        /// <summary>
        /// Cached delegate for Java-to-.NET calls of initiateUi, created on first request and
        /// shared by every instance through the static field.
        /// </summary>
        static Delegate cb_initiateUi_Landroid_view_View_;
#pragma warning disable 0169
        /// <summary>
        /// Reached only by name from the Register connector string, hence the silenced
        /// unused-member warning; the cast fixes the native shape (env, this, view).
        /// </summary>
        static Delegate GetInitiateUi_Landroid_view_View_Handler ()
        {
            if (cb_initiateUi_Landroid_view_View_ == null)
                cb_initiateUi_Landroid_view_View_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>) n_InitiateUi_Landroid_view_View_);
            return cb_initiateUi_Landroid_view_View_;
        }

        /// <summary>
        /// Entry point when Java calls initiateUi: finds the managed listener behind native__this
        /// and the View peer for native_view without taking ownership of either JNI reference, then
        /// forwards the call.
        /// </summary>
        static void n_InitiateUi_Landroid_view_View_ (IntPtr jnienv, IntPtr native__this, IntPtr native_view)
        {
            var __this = global::Java.Lang.Object.GetObject<IBottomSheetInteractionListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Android.Views.View view = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_view, JniHandleOwnership.DoNotTransfer);
            __this.InitiateUi (view);
        }
#pragma warning restore 0169

        /// <summary>
        /// Method id cached per instance; zero means it has not been looked up yet, so only the
        /// first call pays for GetMethodID.
        /// </summary>
        IntPtr id_initiateUi_Landroid_view_View_;
        /// <summary>
        /// Resolves the id against the object's own class, places the single argument in a
        /// stack-allocated JValue and sends a null view as a null Java reference (IntPtr.Zero).
        /// </summary>
        public unsafe void InitiateUi (global::Android.Views.View view)
        {
            if (id_initiateUi_Landroid_view_View_ == IntPtr.Zero)
                id_initiateUi_Landroid_view_View_ = JNIEnv.GetMethodID (class_ref, "initiateUi", "(Landroid/view/View;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (view == null ? IntPtr.Zero : ((global::Java.Lang.Object) view).Handle);
            JNIEnv.CallVoidMethod (Handle, id_initiateUi_Landroid_view_View_, __args);
        }

        /// <summary>
        /// setCustomStyle repeats the initiateUi pattern: a lazily cached static delegate for
        /// incoming calls and a per-instance method id for outgoing ones.
        /// </summary>
        static Delegate cb_setCustomStyle_Landroid_view_View_;
#pragma warning disable 0169
        static Delegate GetSetCustomStyle_Landroid_view_View_Handler ()
        {
            if (cb_setCustomStyle_Landroid_view_View_ == null)
                cb_setCustomStyle_Landroid_view_View_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>) n_SetCustomStyle_Landroid_view_View_);
            return cb_setCustomStyle_Landroid_view_View_;
        }

        static void n_SetCustomStyle_Landroid_view_View_ (IntPtr jnienv, IntPtr native__this, IntPtr native_view)
        {
            var __this = global::Java.Lang.Object.GetObject<IBottomSheetInteractionListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Android.Views.View view = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_view, JniHandleOwnership.DoNotTransfer);
            __this.SetCustomStyle (view);
        }
#pragma warning restore 0169

        IntPtr id_setCustomStyle_Landroid_view_View_;
        public unsafe void SetCustomStyle (global::Android.Views.View view)
        {
            if (id_setCustomStyle_Landroid_view_View_ == IntPtr.Zero)
                id_setCustomStyle_Landroid_view_View_ = JNIEnv.GetMethodID (class_ref, "setCustomStyle", "(Landroid/view/View;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (view == null ? IntPtr.Zero : ((global::Java.Lang.Object) view).Handle);
            JNIEnv.CallVoidMethod (Handle, id_setCustomStyle_Landroid_view_View_, __args);
        }

        /// <summary>
        /// setSearchEditText has no arguments, so its native delegate takes only (env, this) and
        /// the outgoing call passes no JValue array.
        /// </summary>
        static Delegate cb_setSearchEditText;
#pragma warning disable 0169
        static Delegate GetSetSearchEditTextHandler ()
        {
            if (cb_setSearchEditText == null)
                cb_setSearchEditText = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr>) n_SetSearchEditText);
            return cb_setSearchEditText;
        }

        static void n_SetSearchEditText (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<IBottomSheetInteractionListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.SetSearchEditText ();
        }
#pragma warning restore 0169

        IntPtr id_setSearchEditText;
        public void SetSearchEditText ()
        {
            if (id_setSearchEditText == IntPtr.Zero)
                id_setSearchEditText = JNIEnv.GetMethodID (class_ref, "setSearchEditText", "()V");
            JNIEnv.CallVoidMethod (Handle, id_setSearchEditText);
        }

        /// <summary>
        /// setupRecyclerView repeats the initiateUi pattern; the name and signature strings here
        /// and in its Register attribute have to agree.
        /// </summary>
        static Delegate cb_setupRecyclerView_Landroid_view_View_;
#pragma warning disable 0169
        static Delegate GetSetupRecyclerView_Landroid_view_View_Handler ()
        {
            if (cb_setupRecyclerView_Landroid_view_View_ == null)
                cb_setupRecyclerView_Landroid_view_View_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>) n_SetupRecyclerView_Landroid_view_View_);
            return cb_setupRecyclerView_Landroid_view_View_;
        }

        static void n_SetupRecyclerView_Landroid_view_View_ (IntPtr jnienv, IntPtr native__this, IntPtr native_view)
        {
            var __this = global::Java.Lang.Object.GetObject<IBottomSheetInteractionListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Android.Views.View view = global::Java.Lang.Object.GetObject<global::Android.Views.View> (native_view, JniHandleOwnership.DoNotTransfer);
            __this.SetupRecyclerView (view);
        }
#pragma warning restore 0169

        IntPtr id_setupRecyclerView_Landroid_view_View_;
        public unsafe void SetupRecyclerView (global::Android.Views.View view)
        {
            if (id_setupRecyclerView_Landroid_view_View_ == IntPtr.Zero)
                id_setupRecyclerView_Landroid_view_View_ = JNIEnv.GetMethodID (class_ref, "setupRecyclerView", "(Landroid/view/View;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (view == null ? IntPtr.Zero : ((global::Java.Lang.Object) view).Handle);
            JNIEnv.CallVoidMethod (Handle, id_setupRecyclerView_Landroid_view_View_, __args);
        }

        /// <summary>
        /// Peer metadata shared by all Invoker instances; java_class_ref, JniPeerMembers and
        /// ThresholdType all read from it.
        /// </summary>
        internal static readonly Java.Interop.JniPeerMembers _members = new Java.Interop.JniPeerMembers ("com/tortevio/countrypicker/listeners/BottomSheetInteractionListener", typeof (IBottomSheetInteractionListenerInvoker));
    }

    /// <summary>
    /// Event data for InitiateUi handlers, holding the View passed to the callback, which may be
    /// null.
    /// </summary>
    public class InitiateUiEventArgs : global::System.EventArgs
    {
        public InitiateUiEventArgs (global::Android.Views.View view)
        {
            this.view = view;
        }

        global::Android.Views.View view;
        public global::Android.Views.View View {
            get { return view; }
        }
    }

    /// <summary>
    /// Event data for SetCustomStyle handlers, carrying the callback's View unchanged.
    /// </summary>
    public class SetCustomStyleEventArgs : global::System.EventArgs
    {
        public SetCustomStyleEventArgs (global::Android.Views.View view)
        {
            this.view = view;
        }

        global::Android.Views.View view;
        public global::Android.Views.View View {
            get { return view; }
        }
    }

    /// <summary>
    /// Event data for SetupRecyclerView handlers, carrying the callback's View unchanged.
    /// </summary>
    public class SetupRecyclerViewEventArgs : global::System.EventArgs
    {
        public SetupRecyclerViewEventArgs (global::Android.Views.View view)
        {
            this.view = view;
        }

        global::Android.Views.View view;
        public global::Android.Views.View View {
            get { return view; }
        }
    }

    /// <summary>
    /// Registered under the mono/ Java class name, so each instance has a Java object of that class
    /// that Java code can hold as the listener.
    /// </summary>
    [global::Android.Runtime.Register ("mono/com/tortevio/countrypicker/listeners/BottomSheetInteractionListenerImplementor")]
    internal sealed class IBottomSheetInteractionListenerImplementor : global::Java.Lang.Object, IBottomSheetInteractionListener {

        /// <summary>
        /// Object passed as sender to all four handlers, set once in the constructor.
        /// </summary>
        object sender;

        /// <summary>
        /// StartCreateInstance makes the Java object for the no-argument constructor signature, and
        /// TransferLocalRef lets the base take over that local reference. FinishCreateInstance then
        /// completes construction once this peer holds the handle.
        /// </summary>
        public IBottomSheetInteractionListenerImplementor (object sender)
            : base (
                global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/tortevio/countrypicker/listeners/BottomSheetInteractionListenerImplementor", "()V"),
                JniHandleOwnership.TransferLocalRef)
        {
            global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
            this.sender = sender;
        }

#pragma warning disable 0649
        /// <summary>
        /// Assigned from outside the class; warning 0649 is silenced because nothing in this type
        /// writes it.
        /// </summary>
        public EventHandler<InitiateUiEventArgs> InitiateUiHandler;
#pragma warning restore 0649

        public void InitiateUi (global::Android.Views.View view)
        {
            // Reading the field into a local first means a handler cleared between the null test
            // and the call cannot cause a NullReferenceException; with no handler the callback
            // does nothing.
            var __h = InitiateUiHandler;
            if (__h != null)
                __h (sender, new InitiateUiEventArgs (view));
        }
#pragma warning disable 0649
        public EventHandler<SetCustomStyleEventArgs> SetCustomStyleHandler;
#pragma warning restore 0649

        public void SetCustomStyle (global::Android.Views.View view)
        {
            var __h = SetCustomStyleHandler;
            if (__h != null)
                __h (sender, new SetCustomStyleEventArgs (view));
        }
#pragma warning disable 0649
        /// <summary>
        /// A plain EventHandler, because setSearchEditText carries no data; handlers receive a new
        /// empty EventArgs.
        /// </summary>
        public EventHandler SetSearchEditTextHandler;
#pragma warning restore 0649

        public void SetSearchEditText ()
        {
            var __h = SetSearchEditTextHandler;
            if (__h != null)
                __h (sender, new EventArgs ());
        }
#pragma warning disable 0649
        public EventHandler<SetupRecyclerViewEventArgs> SetupRecyclerViewHandler;
#pragma warning restore 0649

        public void SetupRecyclerView (global::Android.Views.View view)
        {
            var __h = SetupRecyclerViewHandler;
            if (__h != null)
                __h (sender, new SetupRecyclerViewEventArgs (view));
        }
        /// <summary>
        /// True only when none of the four handler fields is set, so the implementor would do
        /// nothing on any callback.
        /// </summary>
        internal static bool __IsEmpty (IBottomSheetInteractionListenerImplementor value)
        {
            return value.InitiateUiHandler == null && value.SetCustomStyleHandler == null && value.SetSearchEditTextHandler == null && value.SetupRecyclerViewHandler == null;
        }
    }
}
