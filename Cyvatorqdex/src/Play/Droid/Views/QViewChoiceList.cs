/*
 * Groups choice views into an Android RadioGroup whose value is the one-based position of the
 * checked button, with 0 meaning none. Load adds each child's radio button with a freshly
 * generated Id. A check change maps the Id back to a position to update Value. SetValue checks the
 * button at a given position, and only on Android 8.0 posts a delayed redraw of that button.
 */
namespace Cyvator.qdex.Play.Droid.Views
{
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Java.Lang;
    using System;
    using Cyvator.qdex.Core;
    using Cyvator.qdex.Core.Style;
    using Cyvator.qdex.Core.Views;

    public class QViewChoiceList : QViewChoiceListBase
    {
        public override string EntityName => "Choice";
        private RadioGroup radioGroup;

        [Unity.InjectionConstructor]
        public QViewChoiceList(Cyvator.qdex.Core.Bindings.IQChoiceList model) : base(model)
        {
            Initialize();
        }

        private void Initialize()
        {
            radioGroup = new RadioGroup(QAndroidContext.CurrentContext);
            // Fires on user taps and when SetValue checks a button, so Value is updated on both
            // paths.
            radioGroup.CheckedChange += new EventHandler<RadioGroup.CheckedChangeEventArgs>(CheckChangedHandler);
            NativeView = radioGroup;
        }

        private void CheckChangedHandler(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            var activeRadio = radioGroup.FindViewById(e.CheckedId);    // The value is the one-based child index
            // Example: checking the third button gives IndexOfChild 2, so Value becomes 3.
            Value = radioGroup.IndexOfChild(activeRadio) + 1;
        }

        public override void Load()
        {
            base.Load();
            if (radioGroup == null)
            {
                Initialize();
            }

            // A list without children still keeps its empty group as the native view.
            if (Children == null)
            {
                return;
            }

            foreach (IQViewChoice child in Children)
            {
                child.Load();

                if (child.NativeView is RadioButton nativeChild)
                {
                    // Ids come from View.GenerateViewId, so they are unique within the app and
                    // never clash with declared resource ids.
                    nativeChild.Id = View.GenerateViewId(); // A stable Id is required for the RadioGroup, as we use the ID of the button to retrieve its index for the binding value
                    radioGroup.AddView(nativeChild);
                }
                else
                {
                    // Any child whose native view is not a RadioButton stops the load with a
                    // QException. Children added before it stay in the group.
                    throw new QException(this, "Only RadioButton views may be children of the RadioGroup parent view group.");
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && radioGroup != null)
            {
                radioGroup.CheckedChange -= CheckChangedHandler;
                radioGroup = null;
            }

            base.Dispose(disposing);
        }

        public override void ApplyStyle()
        {
            if (!Style.GetStyle(QStyleKey.UseNativeStyles, false))
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    // Only the background is styled; the buttons style themselves.
                    radioGroup.SetBackgroundColor(Style.GetStyle(QStyleKey.BackgroundColor, QColor.Transparent).ToColor());
                });
            }
        }

        protected override Int32 GetValue()
        {
            var index = 0;
            // With nothing checked, the group reports no id, FindViewById finds nothing, and 0 is
            // returned.
            var activeRadio = radioGroup.FindViewById(radioGroup.CheckedRadioButtonId);    // The value is the one-based child index

            if (activeRadio != null)
            {
                index = radioGroup.IndexOfChild(activeRadio) + 1;
            }
            return index;
        }

        protected override void SetValue(Int32 selectedIndex)
        {
            // GetChildAt returns null for an out-of-range position, so 0 or a position past the
            // last child checks nothing.
            var targetRadio = (RadioButton)radioGroup.GetChildAt(selectedIndex - 1);
            if (targetRadio != null)
            {
                targetRadio.Checked = true;

                // Runs only when the device's SDK level is Android 8.0 (API 26). After 250 ms it
                // snaps the button's drawable to its checked state, and a warning is logged if the
                // button was disposed meanwhile.
                if (Build.VERSION.SdkInt == BuildVersionCodes.O) // Hot Fix for Android 8.0, ONLY!
                {
                    targetRadio.PostOnAnimationDelayed(new Runnable(() =>
                    {
                        try
                        {
                            targetRadio?.JumpDrawablesToCurrentState();
                        } 
                        catch (ObjectDisposedException e)
                        {
                            QLog.LogException(this, e, QLogLevel.Warning);
                        }
                    }), 250L);
                }
            }
        }
    }
}
