	using System;
	using Android.Runtime;
	using Java.Interop;

	namespace Com.Tortevio.CountryPickerLib {
		/// <summary>
		/// Bound to the Java class that carries one country of the picker: its ISO code and its name.
		/// Instances only come from Java (the lookups, the listener callbacks), so the wrapping
		/// constructor is the only one.
		/// </summary>
		[global::Android.Runtime.Register ("com/tortevio/countrypicker/Country", DoNotGenerateAcw=true)]
		public class Country : global::Java.Lang.Object {
			internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/tortevio/countrypicker/Country", typeof (Country));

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

			protected Country (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			static Delegate cb_getCode;

			static Delegate GetGetCodeHandler ()
			{
				if (cb_getCode == null)
					cb_getCode = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr> (n_GetCode));
				return cb_getCode;
			}

			static IntPtr n_GetCode (IntPtr jnienv, IntPtr native__this)
			{
				var __this = global::Java.Lang.Object.GetObject<Country> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.NewString (__this.Code);
			}

			/// <summary>
			/// The ISO 3166 two-letter code, such as "DE".
			/// </summary>
			public virtual unsafe string Code {
				[Register ("getCode", "()Ljava/lang/String;", "GetGetCodeHandler")]
				get {
					const string __id = "getCode.()Ljava/lang/String;";
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// The returned string reference is local; GetString copies it and releases it.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			static Delegate cb_getName;

			static Delegate GetGetNameHandler ()
			{
				if (cb_getName == null)
					cb_getName = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr> (n_GetName));
				return cb_getName;
			}

			static IntPtr n_GetName (IntPtr jnienv, IntPtr native__this)
			{
				var __this = global::Java.Lang.Object.GetObject<Country> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.NewString (__this.Name);
			}

			/// <summary>
			/// The country's display name, as the picker lists it.
			/// </summary>
			public virtual unsafe string Name {
				[Register ("getName", "()Ljava/lang/String;", "GetGetNameHandler")]
				get {
					const string __id = "getName.()Ljava/lang/String;";
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}
		}
	}
