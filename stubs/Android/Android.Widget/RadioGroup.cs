// Stands in for Android.Widget.RadioGroup of Xamarin's Mono.Android (android.widget.RadioGroup): a column
// of radio buttons of which one at most is checked. Checking a button unchecks the one checked before and
// raises CheckedChange with its id, as on Android.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/RadioGroup", DoNotGenerateAcw = true)]
    public class RadioGroup : LinearLayout
    {
        int checkedId = NoId;
        bool protectFromCheckedChange;

        public RadioGroup(Context context)
            : this(context, null)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The id of the checked button, or -1 (NoId) when none is checked.
        /// </summary>
        public int CheckedRadioButtonId
        {
            get { return checkedId; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// A button added checked becomes the checked one; the group follows each button's changes.
        /// </summary>
        public override void AddView(View child, int index)
        {
            // A button with no id keeps NoId here. Checking it then records NoId, as if no button
            // were checked. Android instead gives such a button a generated id when it is added.
            RadioButton button = child as RadioButton;
            if (button != null)
            {
                if (button.Checked)
                {
                    protectFromCheckedChange = true;
                    if (checkedId != NoId)
                    {
                        SetCheckedStateForView(checkedId, false);
                    }
                    protectFromCheckedChange = false;
                    SetCheckedId(button.Id);
                }
                button.CheckedChange += ChildCheckedChange;
            }
            base.AddView(child, index);
        }

        public override void RemoveView(View view)
        {
            RadioButton button = view as RadioButton;
            if (button != null)
            {
                button.CheckedChange -= ChildCheckedChange;
            }
            base.RemoveView(view);
        }

        void ChildCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (protectFromCheckedChange)
            {
                return;
            }
            protectFromCheckedChange = true;
            if (checkedId != NoId)
            {
                SetCheckedStateForView(checkedId, false);
            }
            protectFromCheckedChange = false;
            SetCheckedId(((View) sender).Id);
        }

        void SetCheckedStateForView(int viewId, bool isChecked)
        {
            RadioButton button = FindViewById(viewId) as RadioButton;
            if (button != null)
            {
                button.Checked = isChecked;
            }
        }

        void SetCheckedId(int id)
        {
            checkedId = id;
            EventHandler<CheckedChangeEventArgs> handler = CheckedChange;
            if (handler != null)
            {
                handler(this, new CheckedChangeEventArgs(id));
            }
        }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }
    }
}
