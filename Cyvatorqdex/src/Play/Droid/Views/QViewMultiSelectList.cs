using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;
using Unity;

namespace Cyvator.qdex.Play.Droid.Views {
	/// <summary>
	/// Multi-select list view implementation for Android.
	/// </summary>
	public class QViewMultiSelectList : QViewMultiSelectListBase {
		// -----------------------------------
		// INTERNAL VARIABLES
		// -----------------------------------
		private CheckBoxGroup checkBoxGroup;
		// -----------------------------------
		// CONSTRUCTOR AND INITIALIZER METHODS
		// -----------------------------------
		/// <summary>
		/// Inject base QModel as constructor
		/// </summary>
		/// <param name="model">data model represented by this QView</param>
		[InjectionConstructor]
		public QViewMultiSelectList(IQMultiSelectList model) : base(model) {
			// Initialize the QML types and properties
			Initialize();
		}
		/// <summary>
		/// This method serves as the initializer for this view
		/// </summary>
		private void Initialize() {
			checkBoxGroup = new CheckBoxGroup(QAndroidContext.CurrentContext);
			NativeView = checkBoxGroup;
		}
		// -----------------------------------
		// INITIALIZATION AND DESTRUCTION
		// -----------------------------------
		/// <summary>
		/// Perform final initialization steps and add the view to its parent.
		/// </summary>
		public override void Load() {
			base.Load();

			// Dispose nulls the group, so Load after Dispose builds a new one here before children
			// are added.
			if(checkBoxGroup == null) {
				Initialize();
			}

			// Without children the group is left empty and unpadded.
			if(Children == null) {
				return;
			}

			checkBoxGroup.SetPadding(8, 0,0,0);

			foreach(IQViewOption child in Children) {
				// Load this child
				child.Load();
				// Add our child views
				if(child?.NativeView is Android.Widget.CheckBox) {
					// Get the native view
					var option = (Android.Widget.CheckBox)child.NativeView;
					// Generate a view identifier
					option.Id = Android.Views.View.GenerateViewId();
					// Add it to our parent group
					checkBoxGroup.AddView(option);
					// Subscribe to the click event to update the value after changes have been made
					option.Click += Option_Clicked;
				} else {
					// Load stops at the first child whose native view is not a CheckBox; children
					// before it are already added and subscribed.
					throw new QException(this, "Only CheckBox views may be children of the CheckBoxGroup parent view group.");
				}
			}
		}
		/// <summary>
		/// Perform cleanup steps that need to occur when a view is to be removed from
		/// the view heirarchy.
		/// </summary>
		public override void Unload() {
			// -------------------------------------------------
			// MESSAGE HANDLING
			// -------------------------------------------------
			if(Children != null) {
				// Detaches the same handler Load attached, so an unloaded view no longer writes
				// Value on clicks.
				foreach(IQViewOption child in Children) {
					if(child.NativeView is Android.Widget.CheckBox) {
						((Android.Widget.CheckBox)child.NativeView).Click -= Option_Clicked;
					}
				}
			}
			base.Unload();
		}

		private void Option_Clicked(object sender, EventArgs e) {
			// Each click rebuilds the whole selection from all boxes rather than toggling one
			// entry.
			Value = GetValue();
		}

		/// <summary>
		/// Disposes of this view and all resources associated with it.
		/// </summary>
		/// <param name="disposing">Whether to dispose managed resources.</param>
		protected override void Dispose(bool disposing) {
			// Only worry about managed resources (that is handled by unreferencing from the view heirarchy).
			if(disposing && checkBoxGroup != null) {
				// Only the group is disposed here; the child check boxes are not disposed in this
				// method.
				checkBoxGroup.Dispose();
				checkBoxGroup = null;
			}

			base.Dispose(disposing);
		}
		// ------------------------------------------------
		// PROPERTIES
		// ------------------------------------------------
		/// <summary>
		/// Returns the name of this type of entity for analytics.
		/// </summary>
		public override string EntityName {
			get {
				return "MultiSelect";
			}
		}
		// ------------------------------------------------
		// METHODS
		// ------------------------------------------------
		/// <summary>
		/// Apply this QView's style to itself
		/// </summary>
		public override void ApplyStyle() {
			bool renderAsPlatformElements = Style.GetStyle(QStyleKey.UseNativeStyles, false);
			if(!renderAsPlatformElements) {
				// The background is set on the UI thread; when native rendering is requested the
				// platform look is kept and no background is applied.
				QAndroidContext.CurrentContext.RunOnUiThread(() => {
					// Get the style components from this style
					QColor backgroundColor		 = Style.GetStyle<QColor>(QStyleKey.BackgroundColor,				QColor.Transparent);
					checkBoxGroup.SetBackgroundColor(backgroundColor.ToColor());
				});
			}
		}
		// ------------------------------------------------
		// GETTER METHOD
		// ------------------------------------------------
		/// <summary>
		/// This method returns the current 1-indexed choice(s) of the list as a vector, where
		/// zero indicates that no options are selected.
		/// </summary>
		/// <returns>
		/// A vector corresponding to the indices of the chosen option(s).
		/// </returns>
		protected override vector GetValue() {
			// Get the list of indices of checked boxes
			var checkedIndices = new List<int>();
			// Index i counts every child, including any that are not check boxes, so positions
			// stay aligned with the order of Children.
			var numChildren = Children.Count;
			for(int i = 0; i < numChildren; i++) {
				var child = Children[i] as IQViewOption;
				if(child?.NativeView is Android.Widget.CheckBox) {
					var option = (Android.Widget.CheckBox)child.NativeView;
					if(option.Checked) {
						// Positions are stored 1-based so that 0 can stand for no selection;
						// checking the first and third of four boxes gives [1, 3].
						checkedIndices.Add(i + 1);
					}
				}
			}
			// Check if zero options are checked
			if(!checkedIndices.Any()) {
				// With nothing checked the result is [0], never an empty vector.
				checkedIndices.Add(0);
			}
			// Return the vector
			return new vector(checkedIndices.OrderBy(x => x).Select(x => (double)x).ToArray());
		}
		// ------------------------------------------------
		// SETTER METHOD
		// ------------------------------------------------
		/// <summary>
		/// This method takes a double containing the one(s)-based index of the element(s) to select where 
		/// zero indicates that no options are selected.
		/// </summary>
		protected override void SetValue(vector selectedIndices) {
			// Get the number of children
			var numChildren = Children.Count;
			// Covert the indices double precision vector to an integer list
			var indexList = VectorToList(selectedIndices);
			// First we'll check all the boxes in the indexList
			foreach(int index in indexList) {
				try {
					// The index is 1-based while GetChildAt is 0-based; a 0 entry, meaning nothing
					// selected, asks for child -1, which yields null here and is skipped.
					var child = checkBoxGroup.GetChildAt(index - 1) as Android.Widget.CheckBox;
					if(child != null) {
						child.Checked = true;
					}
				} catch(Exception e) {
					// A failure on one index is logged and the loop moves on, so the remaining
					// boxes are still updated.
					QLog.LogException(this, e);
				}
			}
			// Now, we'll check all the boxes that are not in the indexList with uncheck them
			foreach(int index in Enumerable.Range(1, numChildren).Except(indexList).ToList()) {
				try {
					var child = checkBoxGroup.GetChildAt(index - 1) as Android.Widget.CheckBox;
					if(child != null) {
						child.Checked = false;
					}
				} catch(Exception e) {
					QLog.LogException(this, e);
				}
			}
		}
		// ------------------------------------------------
		// PRIVATE TYPES
		// ------------------------------------------------
		private class CheckBoxGroup : Android.Widget.LinearLayout {
			// ------------------------------------------------
			// CONSTRUCORS
			// ------------------------------------------------
			/// <summary>
			/// Constructor sets the context as the parent
			/// </summary>
			public CheckBoxGroup(Context context) : base(context) {
				Initialize();
			}
			/// <summary>
			/// Contructor with attributes
			/// </summary>
			public CheckBoxGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) {
				Initialize();
			}
			/// <summary>
			/// Constructor with attributes and a defStyle
			/// </summary>
			public CheckBoxGroup(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) {
				Initialize();
			}
			/// <summary>
			/// Constructor with more arguments and a defStyle
			/// </summary>
			public CheckBoxGroup(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) {
				Initialize();
			}
			/// <summary>
			/// Used by Xamarin.Android to specify a constructor which takes a JNI handle
			/// to the managed memory pendant of a Xamarin.Android view instance object.
			/// It marshals the pendant as a parameter to the base class constructor
			/// and transfers ownership of the Xamarin.Android managed memory pendant
			/// to the Xamarin.Android runtime.
			/// </summary>
			protected CheckBoxGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) {
				Initialize();
			}
			/// <summary>
			/// Initialize any Android state which needs to be retained after a Xamarin.Android
			/// object is marshalled to Java.
			/// </summary>
			void Initialize() {
				// Every constructor, including the JNI-handle one, sets vertical layout so options
				// always stack top to bottom.
				Orientation = Android.Widget.Orientation.Vertical;
			}
		}
	}
}
