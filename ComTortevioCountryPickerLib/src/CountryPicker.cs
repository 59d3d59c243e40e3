	/*
	 * Exposes a Java country-picker class and its nested Builder and comparator classes to C# by
	 * forwarding each member over JNI. A managed call such as GetCountryByISO or Builder.SortBy
	 * follows the same steps: it resolves a cached method ID through a per-class JniPeerMembers
	 * table, packs its arguments into a stack array of JniArgumentValue, invokes the Java method,
	 * and wraps any returned reference as a managed peer that takes over the local reference.
	 * Calls from Java arrive at the static n_ methods, which rebuild managed objects from raw
	 * handles and call the virtual member, so an override in a managed subclass runs; their
	 * handler delegates are created once and cached in static fields. CountryPicker has no public
	 * constructor, so managed code gets one from Builder.Build or from a reference returned by
	 * Java.
	 */
	using System;
	using Android.App;
	using Android.Content;
	using Android.Runtime;
	using Android.Support.V7.App;
	using Android.Views;
	using Java.Interop;
	using Java.Util;
	using System.Collections.Generic;
	using Com.Tortevio.CountryPickerLib.Listeners;

	namespace Com.Tortevio.CountryPickerLib {
		/// <summary>
		/// Binds this type to the existing Java class of the registered name; DoNotGenerateAcw
		/// means no Java wrapper class is produced for it, so the Java class itself must be present
		/// at run time.
		/// </summary>
		[global::Android.Runtime.Register ("com/tortevio/countrypicker/CountryPicker", DoNotGenerateAcw=true)]
		public class CountryPicker : global::Java.Lang.Object, IBottomSheetInteractionListener {
			/// <summary>
			/// Sort-mode values mirroring the Java static fields of the registered names;
			/// Builder.SortBy takes a plain int, so nothing on the managed side checks that a value
			/// passed there is one of these four.
			/// </summary>
			[Register ("SORT_BY_NAME")]
			public const int SortByName = 0x1;
			[Register ("SORT_BY_ISO")]
			public const int SortByIso = 0x2;
			[Register ("SORT_BY_DIAL_CODE")]
			public const int SortByDialCode = 0x3;
			/// <summary>
			/// SortByNone is 0 and the other sort values run 1 to 3; as C# constants they are
			/// copied into calling assemblies at build time, so a change here is not seen by
			/// callers until they are rebuilt.
			/// </summary>
			[Register ("SORT_BY_NONE")]
			public const int SortByNone = 0x0;

			/// <summary>
			/// Theme values mirroring the registered Java fields; Builder.Theme, like SortBy, takes
			/// any int and does no range check here.
			/// </summary>
			[Register ("THEME_OLD")]
			public const int ThemeOld = 0x1;
			[Register ("THEME_NEW")]
			public const int ThemeNew = 0x2;

			/// <summary>
			/// Caches the Java class reference and the method IDs resolved from the id strings used
			/// below, each the Java method name and its JNI signature joined by a dot; a mistake in
			/// one of those strings shows up only at run time, when the method lookup fails.
			/// </summary>
			internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/tortevio/countrypicker/CountryPicker", typeof (CountryPicker));

			/// <summary>
			/// Raw JNI handle of the Java class, read from the same cached peer type that
			/// ThresholdClass returns.
			/// </summary>
			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// The runtime goes through this table for every InvokeVirtual call made on an instance
			/// of this type.
			/// </summary>
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// ThresholdClass and ThresholdType tell the runtime which Java class and managed type
			/// this binding stands for; when the instance is a managed subclass, calls through
			/// _members go non-virtually to the Java implementation, so a base call from a managed
			/// override does not loop back into that override.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Used by the runtime to wrap a Java object that already exists, such as the result of
			/// Builder.Build; transfer says whether the new wrapper takes ownership of the passed
			/// reference.
			/// </summary>
			protected CountryPicker (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Handler delegate for calls from Java into getCountryFromSIM, built on first request
			/// and then reused; every cb_ field in this file follows this lazy pattern.
			/// </summary>
			static Delegate cb_getCountryFromSIM;

			/// <summary>
			/// Named in the Register attribute on CountryFromSIM; the runtime asks for it when a
			/// managed subclass is registered with Java, so the Java method routes into
			/// n_GetCountryFromSIM, and JNINativeWrapper.CreateDelegate wraps the target so a
			/// managed exception goes to the runtime's unhandled-exception handling instead of
			/// unwinding through native frames.
			/// </summary>
			static Delegate GetGetCountryFromSIMHandler ()
			{
				if (cb_getCountryFromSIM == null)
					cb_getCountryFromSIM = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr> (n_GetCountryFromSIM));
				return cb_getCountryFromSIM;
			}

			/// <summary>
			/// Entry point from Java: DoNotTransfer because the reference to this belongs to the
			/// calling frame, the virtual property is read so a subclass override answers, and
			/// ToLocalJniHandle returns a new local reference, or IntPtr.Zero for a null Country,
			/// that Java then owns.
			/// </summary>
			static IntPtr n_GetCountryFromSIM (IntPtr jnienv, IntPtr native__this)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.CountryFromSIM);
			}

			public virtual unsafe Country CountryFromSIM {
				[Register ("getCountryFromSIM", "()Lcom/tortevio/countrypicker/Country;", "GetGetCountryFromSIMHandler")]
				get {
					// _members resolves this name-and-signature key to a method ID on first use
					// and reuses it afterwards.
					const string __id = "getCountryFromSIM.()Lcom/tortevio/countrypicker/Country;";
					// Null stands for the argument array because the Java getter takes no
					// arguments.
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// TransferLocalRef lets the wrapper take over the returned local reference, so
					// it is released with the wrapper rather than left behind; a Java null comes
					// back as null.
					return global::Java.Lang.Object.GetObject<Country> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			static Delegate cb_getCountryByISO_Ljava_lang_String_;

			static Delegate GetGetCountryByISO_Ljava_lang_String_Handler ()
			{
				if (cb_getCountryByISO_Ljava_lang_String_ == null)
					cb_getCountryByISO_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr, IntPtr> (n_GetCountryByISO_Ljava_lang_String_));
				return cb_getCountryByISO_Ljava_lang_String_;
			}

			static IntPtr n_GetCountryByISO_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_countryIsoCode)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Copies the Java string into a managed string without deleting the caller's
				// reference; a Java null becomes a null string.
				var countryIsoCode = JNIEnv.GetString (native_countryIsoCode, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.GetCountryByISO (countryIsoCode));
			}

			[Register ("getCountryByISO", "(Ljava/lang/String;)Lcom/tortevio/countrypicker/Country;", "GetGetCountryByISO_Ljava_lang_String_Handler")]
			public virtual unsafe Country GetCountryByISO (string countryIsoCode)
			{
				const string __id = "getCountryByISO.(Ljava/lang/String;)Lcom/tortevio/countrypicker/Country;";
				// Creates a Java string local reference for the argument; a null string gives
				// IntPtr.Zero, so Java receives null.
				IntPtr native_countryIsoCode = JNIEnv.NewString (countryIsoCode);
				try {
					// One argument slot on the stack, valid only while this method runs, which is
					// why the invocation happens inside the same scope.
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_countryIsoCode);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<Country> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Freed in finally so the local reference is released even when the Java
					// method throws; skipping it would let repeated calls within one native frame
					// pile up local references.
					JNIEnv.DeleteLocalRef (native_countryIsoCode);
				}
			}

			static Delegate cb_getCountryByLocale_Ljava_util_Locale_;

			static Delegate GetGetCountryByLocale_Ljava_util_Locale_Handler ()
			{
				if (cb_getCountryByLocale_Ljava_util_Locale_ == null)
					cb_getCountryByLocale_Ljava_util_Locale_ = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr, IntPtr> (n_GetCountryByLocale_Ljava_util_Locale_));
				return cb_getCountryByLocale_Ljava_util_Locale_;
			}

			static IntPtr n_GetCountryByLocale_Ljava_util_Locale_ (IntPtr jnienv, IntPtr native__this, IntPtr native_locale)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// The Locale is wrapped without taking the caller's reference, which stays valid
				// only for the duration of the callback.
				var locale = global::Java.Lang.Object.GetObject<Locale> (native_locale, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.GetCountryByLocale (locale));
			}

			[Register ("getCountryByLocale", "(Ljava/util/Locale;)Lcom/tortevio/countrypicker/Country;", "GetGetCountryByLocale_Ljava_util_Locale_Handler")]
			public virtual unsafe Country GetCountryByLocale (Locale locale)
			{
				const string __id = "getCountryByLocale.(Ljava/util/Locale;)Lcom/tortevio/countrypicker/Country;";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Passes the Locale wrapper's own handle rather than a new reference, so unlike
				// the string overloads nothing has to be deleted afterwards; a null Locale is sent
				// as Java null.
				__args [0] = new JniArgumentValue ((locale == null) ? IntPtr.Zero : ((global::Java.Lang.Object) locale).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<Country> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}

			static Delegate cb_getCountryByName_Ljava_lang_String_;

			static Delegate GetGetCountryByName_Ljava_lang_String_Handler ()
			{
				if (cb_getCountryByName_Ljava_lang_String_ == null)
					cb_getCountryByName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr, IntPtr> (n_GetCountryByName_Ljava_lang_String_));
				return cb_getCountryByName_Ljava_lang_String_;
			}

			static IntPtr n_GetCountryByName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_countryName)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Same string conversion as the ISO handler: a managed copy, with the caller's
				// reference left in place.
				var countryName = JNIEnv.GetString (native_countryName, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.ToLocalJniHandle (__this.GetCountryByName (countryName));
			}

			[Register ("getCountryByName", "(Ljava/lang/String;)Lcom/tortevio/countrypicker/Country;", "GetGetCountryByName_Ljava_lang_String_Handler")]
			public virtual unsafe Country GetCountryByName (string countryName)
			{
				const string __id = "getCountryByName.(Ljava/lang/String;)Lcom/tortevio/countrypicker/Country;";
				// As in GetCountryByISO, the string reference is created here and is this method's
				// to free in finally.
				IntPtr native_countryName = JNIEnv.NewString (countryName);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_countryName);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<Country> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_countryName);
				}
			}

			static Delegate cb_initiateUi_Landroid_view_View_;

			static Delegate GetInitiateUi_Landroid_view_View_Handler ()
			{
				if (cb_initiateUi_Landroid_view_View_ == null)
					cb_initiateUi_Landroid_view_View_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_InitiateUi_Landroid_view_View_));
				return cb_initiateUi_Landroid_view_View_;
			}

			static void n_InitiateUi_Landroid_view_View_ (IntPtr jnienv, IntPtr native__this, IntPtr native_sheetView)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// The sheet view comes from Java and is wrapped without taking its reference; the
				// setup and style handlers below treat their View the same way.
				var sheetView = global::Java.Lang.Object.GetObject<View> (native_sheetView, JniHandleOwnership.DoNotTransfer);
				__this.InitiateUi (sheetView);
			}

			[Register ("initiateUi", "(Landroid/view/View;)V", "GetInitiateUi_Landroid_view_View_Handler")]
			public virtual unsafe void InitiateUi (View sheetView)
			{
				const string __id = "initiateUi.(Landroid/view/View;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// InitiateUi, SetCustomStyle and SetupRecyclerView each send one View handle
				// directly and return nothing, so any change to the view happens on the Java side;
				// a null view is sent as Java null.
				__args [0] = new JniArgumentValue ((sheetView == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sheetView).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}

			static Delegate cb_setCountries_Ljava_util_List_;

			static Delegate GetSetCountries_Ljava_util_List_Handler ()
			{
				if (cb_setCountries_Ljava_util_List_ == null)
					cb_setCountries_Ljava_util_List_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_SetCountries_Ljava_util_List_));
				return cb_setCountries_Ljava_util_List_;
			}

			static void n_SetCountries_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_countries)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Wraps the incoming java.util.List as a managed IList<Country> without owning the
				// reference.
				var countries = JavaList<Country>.FromJniHandle (native_countries, JniHandleOwnership.DoNotTransfer);
				__this.SetCountries (countries);
			}

			[Register ("setCountries", "(Ljava/util/List;)V", "GetSetCountries_Ljava_util_List_Handler")]
			public virtual unsafe void SetCountries (IList<Country> countries)
			{
				const string __id = "setCountries.(Ljava/util/List;)V";
				// Converts the managed list into a Java list local reference that this method
				// owns; a null list gives IntPtr.Zero.
				IntPtr native_countries = JavaList<Country>.ToLocalJniHandle (countries);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_countries);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					// Freed in finally for the same reason as the string arguments, because the
					// reference was created by this method.
					JNIEnv.DeleteLocalRef (native_countries);
				}
			}

			static Delegate cb_setCustomStyle_Landroid_view_View_;

			static Delegate GetSetCustomStyle_Landroid_view_View_Handler ()
			{
				if (cb_setCustomStyle_Landroid_view_View_ == null)
					cb_setCustomStyle_Landroid_view_View_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_SetCustomStyle_Landroid_view_View_));
				return cb_setCustomStyle_Landroid_view_View_;
			}

			static void n_SetCustomStyle_Landroid_view_View_ (IntPtr jnienv, IntPtr native__this, IntPtr native_sheetView)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var sheetView = global::Java.Lang.Object.GetObject<View> (native_sheetView, JniHandleOwnership.DoNotTransfer);
				__this.SetCustomStyle (sheetView);
			}

			[Register ("setCustomStyle", "(Landroid/view/View;)V", "GetSetCustomStyle_Landroid_view_View_Handler")]
			public virtual unsafe void SetCustomStyle (View sheetView)
			{
				const string __id = "setCustomStyle.(Landroid/view/View;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((sheetView == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sheetView).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}

			static Delegate cb_setSearchEditText;

			static Delegate GetSetSearchEditTextHandler ()
			{
				if (cb_setSearchEditText == null)
					cb_setSearchEditText = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr> (n_SetSearchEditText));
				return cb_setSearchEditText;
			}

			static void n_SetSearchEditText (IntPtr jnienv, IntPtr native__this)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.SetSearchEditText ();
			}

			[Register ("setSearchEditText", "()V", "GetSetSearchEditTextHandler")]
			public virtual unsafe void SetSearchEditText ()
			{
				const string __id = "setSearchEditText.()V";
				// The Java signature ()V takes no arguments, so no argument array is built.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			}

			static Delegate cb_setupRecyclerView_Landroid_view_View_;

			static Delegate GetSetupRecyclerView_Landroid_view_View_Handler ()
			{
				if (cb_setupRecyclerView_Landroid_view_View_ == null)
					cb_setupRecyclerView_Landroid_view_View_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_SetupRecyclerView_Landroid_view_View_));
				return cb_setupRecyclerView_Landroid_view_View_;
			}

			static void n_SetupRecyclerView_Landroid_view_View_ (IntPtr jnienv, IntPtr native__this, IntPtr native_sheetView)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var sheetView = global::Java.Lang.Object.GetObject<View> (native_sheetView, JniHandleOwnership.DoNotTransfer);
				__this.SetupRecyclerView (sheetView);
			}

			[Register ("setupRecyclerView", "(Landroid/view/View;)V", "GetSetupRecyclerView_Landroid_view_View_Handler")]
			public virtual unsafe void SetupRecyclerView (View sheetView)
			{
				const string __id = "setupRecyclerView.(Landroid/view/View;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((sheetView == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sheetView).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}

			static Delegate cb_showBottomSheet_Landroid_support_v7_app_AppCompatActivity_;

			static Delegate GetShowBottomSheet_Landroid_support_v7_app_AppCompatActivity_Handler ()
			{
				if (cb_showBottomSheet_Landroid_support_v7_app_AppCompatActivity_ == null)
					cb_showBottomSheet_Landroid_support_v7_app_AppCompatActivity_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_ShowBottomSheet_Landroid_support_v7_app_AppCompatActivity_));
				return cb_showBottomSheet_Landroid_support_v7_app_AppCompatActivity_;
			}

			static void n_ShowBottomSheet_Landroid_support_v7_app_AppCompatActivity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_activity)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Wrapped as AppCompatActivity because the Java signature names that class; the
				// ShowDialog handler wraps its argument as the plain Activity its own signature
				// names.
				var activity = global::Java.Lang.Object.GetObject<AppCompatActivity> (native_activity, JniHandleOwnership.DoNotTransfer);
				__this.ShowBottomSheet (activity);
			}

			[Register ("showBottomSheet", "(Landroid/support/v7/app/AppCompatActivity;)V", "GetShowBottomSheet_Landroid_support_v7_app_AppCompatActivity_Handler")]
			public virtual unsafe void ShowBottomSheet (AppCompatActivity activity)
			{
				const string __id = "showBottomSheet.(Landroid/support/v7/app/AppCompatActivity;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The activity handle is passed as it is, with a null activity sent as Java null.
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}

			static Delegate cb_showDialog_Landroid_app_Activity_;

			static Delegate GetShowDialog_Landroid_app_Activity_Handler ()
			{
				if (cb_showDialog_Landroid_app_Activity_ == null)
					cb_showDialog_Landroid_app_Activity_ = JNINativeWrapper.CreateDelegate (new Action<IntPtr, IntPtr, IntPtr> (n_ShowDialog_Landroid_app_Activity_));
				return cb_showDialog_Landroid_app_Activity_;
			}

			static void n_ShowDialog_Landroid_app_Activity_ (IntPtr jnienv, IntPtr native__this, IntPtr native_activity)
			{
				var __this = global::Java.Lang.Object.GetObject<CountryPicker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				var activity = global::Java.Lang.Object.GetObject<Activity> (native_activity, JniHandleOwnership.DoNotTransfer);
				__this.ShowDialog (activity);
			}

			[Register ("showDialog", "(Landroid/app/Activity;)V", "GetShowDialog_Landroid_app_Activity_Handler")]
			public virtual unsafe void ShowDialog (Activity activity)
			{
				const string __id = "showDialog.(Landroid/app/Activity;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Same single-handle call as ShowBottomSheet, but the Java signature accepts any
				// Activity, not only an AppCompatActivity.
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			}

			/// <summary>
			/// Binding for the nested Java class CountryPicker$Builder; each setter returns a
			/// Builder, so calls can be chained and finished with Build.
			/// </summary>
			[global::Android.Runtime.Register ("com/tortevio/countrypicker/CountryPicker$Builder", DoNotGenerateAcw=true)]
			public class Builder : global::Java.Lang.Object {
				/// <summary>
				/// Separate peer-members table for the nested class; inside Builder it hides the
				/// outer _members, so its method IDs are resolved against CountryPicker$Builder and
				/// never against CountryPicker.
				/// </summary>
				internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/tortevio/countrypicker/CountryPicker$Builder", typeof (Builder));

				internal static IntPtr class_ref {
					get { return _members.JniPeerType.PeerReference.Handle; }
				}

				public override global::Java.Interop.JniPeerMembers JniPeerMembers {
					get { return _members; }
				}

				protected override IntPtr ThresholdClass {
					get { return _members.JniPeerType.PeerReference.Handle; }
				}

				protected override Type ThresholdType {
					get { return _members.ManagedPeerType; }
				}

				/// <summary>
				/// Runtime wrapping constructor, used when Java hands back a Builder reference that
				/// has no managed peer yet.
				/// </summary>
				protected Builder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
				{
				}

				[global::Android.Runtime.Register (".ctor", "()V", "")]
				public unsafe Builder () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
				{
					// When Java is already constructing a managed subclass, the handle is set
					// before this body runs, so returning here keeps a second Java object from
					// being made.
					if (Handle != IntPtr.Zero)
						return;
					// Starts creating the Java instance with the no-argument constructor; passing
					// GetType() lets a managed subclass be created as its own Java class instead
					// of CountryPicker$Builder.
					JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
					// Takes ownership of the new local reference and registers this wrapper as its
					// peer before FinishCreateInstance, so Java constructor code that calls back
					// into overridden methods finds this instance.
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
				}

				static Delegate cb_build;

				static Delegate GetBuildHandler ()
				{
					if (cb_build == null)
						cb_build = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr> (n_Build));
					return cb_build;
				}

				/// <summary>
				/// Java-to-managed path for build: the managed Build result is turned back into a
				/// new local reference for the caller.
				/// </summary>
				static IntPtr n_Build (IntPtr jnienv, IntPtr native__this)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.Build ());
				}

				[Register ("build", "()Lcom/tortevio/countrypicker/CountryPicker;", "GetBuildHandler")]
				public virtual unsafe CountryPicker Build ()
				{
					const string __id = "build.()Lcom/tortevio/countrypicker/CountryPicker;";
					// Returns the Java CountryPicker; its wrapper is either an already registered
					// peer or one made through the protected CountryPicker constructor.
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<CountryPicker> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}

				static Delegate cb_canSearch_Z;

				static Delegate GetCanSearch_ZHandler ()
				{
					if (cb_canSearch_Z == null)
						cb_canSearch_Z = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, bool, IntPtr> (n_CanSearch_Z));
					return cb_canSearch_Z;
				}

				static IntPtr n_CanSearch_Z (IntPtr jnienv, IntPtr native__this, bool canSearch)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.CanSearch (canSearch));
				}

				[Register ("canSearch", "(Z)Lcom/tortevio/countrypicker/CountryPicker$Builder;", "GetCanSearch_ZHandler")]
				public virtual unsafe global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder CanSearch (bool canSearch)
				{
					const string __id = "canSearch.(Z)Lcom/tortevio/countrypicker/CountryPicker$Builder;";
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// The bool is sent as a JNI boolean argument.
					__args [0] = new JniArgumentValue (canSearch);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					// GetObject reuses the managed peer already registered for the returned Java
					// object when there is one, so if Java returns this same builder the chain
					// keeps working on the same wrapper.
					return global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}

				static Delegate cb_listener_Lcom_tortevio_countrypicker_listeners_OnCountryPickerListener_;

				static Delegate GetListener_Lcom_tortevio_countrypicker_listeners_OnCountryPickerListener_Handler ()
				{
					if (cb_listener_Lcom_tortevio_countrypicker_listeners_OnCountryPickerListener_ == null)
						cb_listener_Lcom_tortevio_countrypicker_listeners_OnCountryPickerListener_ = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr, IntPtr> (n_Listener_Lcom_tortevio_countrypicker_listeners_OnCountryPickerListener_));
					return cb_listener_Lcom_tortevio_countrypicker_listeners_OnCountryPickerListener_;
				}

				static IntPtr n_Listener_Lcom_tortevio_countrypicker_listeners_OnCountryPickerListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_onCountryPickerListener)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					// The listener reference from Java is wrapped as the managed interface without
					// taking ownership.
					var onCountryPickerListener = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.Listeners.IOnCountryPickerListener> (native_onCountryPickerListener, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.Listener (onCountryPickerListener));
				}

				[Register ("listener", "(Lcom/tortevio/countrypicker/listeners/OnCountryPickerListener;)Lcom/tortevio/countrypicker/CountryPicker$Builder;", "GetListener_Lcom_tortevio_countrypicker_listeners_OnCountryPickerListener_Handler")]
				public virtual unsafe global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder Listener (global::Com.Tortevio.CountryPickerLib.Listeners.IOnCountryPickerListener onCountryPickerListener)
				{
					const string __id = "listener.(Lcom/tortevio/countrypicker/listeners/OnCountryPickerListener;)Lcom/tortevio/countrypicker/CountryPicker$Builder;";
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// The cast to Java.Lang.Object requires the listener to derive from it, since
					// any other implementation throws InvalidCastException here; the handle passed
					// is that object's Java peer, through which Java later calls back.
					__args [0] = new JniArgumentValue ((onCountryPickerListener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) onCountryPickerListener).Handle);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}

				static Delegate cb_sortBy_I;

				static Delegate GetSortBy_IHandler ()
				{
					if (cb_sortBy_I == null)
						cb_sortBy_I = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, int, IntPtr> (n_SortBy_I));
					return cb_sortBy_I;
				}

				static IntPtr n_SortBy_I (IntPtr jnienv, IntPtr native__this, int sortBy)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.SortBy (sortBy));
				}

				[Register ("sortBy", "(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;", "GetSortBy_IHandler")]
				public virtual unsafe global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder SortBy (int sortBy)
				{
					const string __id = "sortBy.(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;";
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// The int goes to Java unchanged; 0 to 3 match the outer SortBy constants, and
					// other values are not filtered here.
					__args [0] = new JniArgumentValue (sortBy);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}

				static Delegate cb_style_I;

				static Delegate GetStyle_IHandler ()
				{
					if (cb_style_I == null)
						cb_style_I = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, int, IntPtr> (n_Style_I));
					return cb_style_I;
				}

				static IntPtr n_Style_I (IntPtr jnienv, IntPtr native__this, int style)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.Style (style));
				}

				[Register ("style", "(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;", "GetStyle_IHandler")]
				public virtual unsafe global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder Style (int style)
				{
					const string __id = "style.(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;";
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// The style int is sent unchanged; no constants for it are declared in this
					// file.
					__args [0] = new JniArgumentValue (style);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}

				static Delegate cb_theme_I;

				static Delegate GetTheme_IHandler ()
				{
					if (cb_theme_I == null)
						cb_theme_I = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, int, IntPtr> (n_Theme_I));
					return cb_theme_I;
				}

				static IntPtr n_Theme_I (IntPtr jnienv, IntPtr native__this, int theme)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.Theme (theme));
				}

				[Register ("theme", "(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;", "GetTheme_IHandler")]
				public virtual unsafe global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder Theme (int theme)
				{
					const string __id = "theme.(I)Lcom/tortevio/countrypicker/CountryPicker$Builder;";
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// Sent unchecked; the outer class declares ThemeOld as 1 and ThemeNew as 2 as
					// registered Java fields.
					__args [0] = new JniArgumentValue (theme);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}

				static Delegate cb_with_Landroid_content_Context_;

				static Delegate GetWith_Landroid_content_Context_Handler ()
				{
					if (cb_with_Landroid_content_Context_ == null)
						cb_with_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr, IntPtr> (n_With_Landroid_content_Context_));
					return cb_with_Landroid_content_Context_;
				}

				static IntPtr n_With_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					var context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
					return JNIEnv.ToLocalJniHandle (__this.With (context));
				}

				[Register ("with", "(Landroid/content/Context;)Lcom/tortevio/countrypicker/CountryPicker$Builder;", "GetWith_Landroid_content_Context_Handler")]
				public virtual unsafe global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder With (global::Android.Content.Context context)
				{
					const string __id = "with.(Landroid/content/Context;)Lcom/tortevio/countrypicker/CountryPicker$Builder;";
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// The context's own handle is passed directly, so an Activity or Application
					// wrapper works as well, since both derive from Context; null is sent as Java
					// null.
					__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.Builder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}

			}

			/// <summary>
			/// Binding for the Java comparator CountryPicker$ISOCodeComparator; implementing
			/// Java.Util.IComparator lets an instance be passed to Java APIs that take a
			/// Comparator.
			/// </summary>
			[global::Android.Runtime.Register ("com/tortevio/countrypicker/CountryPicker$ISOCodeComparator", DoNotGenerateAcw=true)]
			public class ISOCodeComparator : global::Java.Lang.Object, global::Java.Util.IComparator {
				/// <summary>
				/// Its own peer-members table, keyed to the nested comparator class, separate from
				/// both the outer class and Builder.
				/// </summary>
				internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/tortevio/countrypicker/CountryPicker$ISOCodeComparator", typeof (ISOCodeComparator));

				internal static IntPtr class_ref {
					get { return _members.JniPeerType.PeerReference.Handle; }
				}

				public override global::Java.Interop.JniPeerMembers JniPeerMembers {
					get { return _members; }
				}

				protected override IntPtr ThresholdClass {
					get { return _members.JniPeerType.PeerReference.Handle; }
				}

				protected override Type ThresholdType {
					get { return _members.ManagedPeerType; }
				}

				protected ISOCodeComparator (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
				{
				}

				/// <summary>
				/// Same two-step creation as the Builder constructor: skip if a handle already
				/// exists, otherwise create the Java object, register the peer, then finish
				/// construction.
				/// </summary>
				[global::Android.Runtime.Register (".ctor", "()V", "")]
				public unsafe ISOCodeComparator () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
				{
					if (Handle != IntPtr.Zero)
						return;
					JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
				}

				/// <summary>
				/// Static fields belong to each class, so this cb_ field and the one of the same
				/// name in NameComparator each cache their own delegate.
				/// </summary>
				static Delegate cb_compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_;

				static Delegate GetCompare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_Handler ()
				{
					if (cb_compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_ == null)
						cb_compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_ = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr, IntPtr, int> (n_Compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_));
					return cb_compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_;
				}

				static int n_Compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_ (IntPtr jnienv, IntPtr native__this, IntPtr native_country, IntPtr native_nextCountry)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.ISOCodeComparator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					// Both Java arguments are wrapped as Country without taking ownership; a Java
					// null becomes null.
					var country = global::Java.Lang.Object.GetObject<Country> (native_country, JniHandleOwnership.DoNotTransfer);
					var nextCountry = global::Java.Lang.Object.GetObject<Country> (native_nextCountry, JniHandleOwnership.DoNotTransfer);
					return __this.Compare (country, nextCountry);
				}

				[Register ("compare", "(Lcom/tortevio/countrypicker/Country;Lcom/tortevio/countrypicker/Country;)I", "GetCompare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_Handler")]
				public virtual unsafe int Compare (global::Java.Lang.Object country, global::Java.Lang.Object nextCountry)
				{
					const string __id = "compare.(Lcom/tortevio/countrypicker/Country;Lcom/tortevio/countrypicker/Country;)I";
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue ((country == null) ? IntPtr.Zero : country.Handle);
					__args [1] = new JniArgumentValue ((nextCountry == null) ? IntPtr.Zero : nextCountry.Handle);
					// Returns the Java result unchanged: under the Comparator contract, negative
					// when country sorts first, zero when the two are equal, positive otherwise.
					var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
					return __rm;
				}

			}

			/// <summary>
			/// Binding for the Java comparator CountryPicker$NameComparator, built on the same
			/// pattern as ISOCodeComparator with its own class table and cached delegate.
			/// </summary>
			[global::Android.Runtime.Register ("com/tortevio/countrypicker/CountryPicker$NameComparator", DoNotGenerateAcw=true)]
			public class NameComparator : global::Java.Lang.Object, global::Java.Util.IComparator {
				internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/tortevio/countrypicker/CountryPicker$NameComparator", typeof (NameComparator));

				internal static IntPtr class_ref {
					get { return _members.JniPeerType.PeerReference.Handle; }
				}

				public override global::Java.Interop.JniPeerMembers JniPeerMembers {
					get { return _members; }
				}

				protected override IntPtr ThresholdClass {
					get { return _members.JniPeerType.PeerReference.Handle; }
				}

				protected override Type ThresholdType {
					get { return _members.ManagedPeerType; }
				}

				protected NameComparator (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
				{
				}

				/// <summary>
				/// Same two-step creation as the other constructors, tied to this comparator's Java
				/// class.
				/// </summary>
				[global::Android.Runtime.Register (".ctor", "()V", "")]
				public unsafe NameComparator () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
				{
					if (Handle != IntPtr.Zero)
						return;
					JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
				}

				static Delegate cb_compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_;

				static Delegate GetCompare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_Handler ()
				{
					if (cb_compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_ == null)
						cb_compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_ = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr, IntPtr, int> (n_Compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_));
					return cb_compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_;
				}

				static int n_Compare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_ (IntPtr jnienv, IntPtr native__this, IntPtr native_country, IntPtr native_nextCountry)
				{
					var __this = global::Java.Lang.Object.GetObject<global::Com.Tortevio.CountryPickerLib.CountryPicker.NameComparator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
					var country = global::Java.Lang.Object.GetObject<Country> (native_country, JniHandleOwnership.DoNotTransfer);
					// Both arguments are wrapped as Country without ownership before the virtual
					// Compare runs, so a managed override receives managed objects.
					var nextCountry = global::Java.Lang.Object.GetObject<Country> (native_nextCountry, JniHandleOwnership.DoNotTransfer);
					return __this.Compare (country, nextCountry);
				}

				[Register ("compare", "(Lcom/tortevio/countrypicker/Country;Lcom/tortevio/countrypicker/Country;)I", "GetCompare_Lcom_tortevio_countrypicker_Country_Lcom_tortevio_countrypicker_Country_Handler")]
				public virtual unsafe int Compare (global::Java.Lang.Object country, global::Java.Lang.Object nextCountry)
				{
					const string __id = "compare.(Lcom/tortevio/countrypicker/Country;Lcom/tortevio/countrypicker/Country;)I";
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					// Null arguments are sent as Java null, and the Java comparison decides what
					// happens with them.
					__args [0] = new JniArgumentValue ((country == null) ? IntPtr.Zero : country.Handle);
					__args [1] = new JniArgumentValue ((nextCountry == null) ? IntPtr.Zero : nextCountry.Handle);
					// The Java int result is returned as it is, with the same sign rules as the
					// ISO comparator.
					var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
					return __rm;
				}

			}
		}

	}
