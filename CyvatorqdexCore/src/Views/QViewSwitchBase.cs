/*
 * Binds a boolean switch model to a native toggle control that subclasses supply through GetValue
 * and SetValue. Model changes only mark the view as needing an update. UpdateNativeView then
 * copies the model value to the control and reapplies style under the model's read lock.
 * Assignments to Value go out through DoPropertyEvent, which runs ValueSetAction to raise
 * OnValueChanged with the control's current state.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
	//-----------------------------------------------------------------------
	public abstract class QViewSwitchBase : QView, IQViewSwitch
	{
		protected abstract bool GetValue();
		protected abstract void SetValue(bool value);

		protected const string entityName = "Toggle";
		protected IQSwitch switchModel;
		
		private Action ValueSetAction;
		private QSenderQueue valueSetQueue;
		
		public const bool DefaultValue = false;
		
		//-----------------------------------------------------------------------
		public QViewSwitchBase(Cyvator.qdex.Core.Bindings.IQSwitch model)
			: base(model)
		{
			valueSetQueue = new QSenderQueue(10);

			// Raises OnValueChanged with the state read back from the native control through
			// GetValue; the value given to the Value setter is not passed on.
			ValueSetAction = () => {
				OnValueChanged?.Invoke(GetValue());
			};

			switchModel = model;
		}
		
		public event QValueChangedHandler<bool> OnValueChanged;
		//-----------------------------------------------------------------------
		public bool Value
		{
			get => throw new NotSupportedException("The Value property getter of the toggle switch view is not supported.");
			set => DoPropertyEvent(ValueSetAction, valueSetQueue, "Value");
		}
		
		//-----------------------------------------------------------------------
		public void ValueChanged(bool value)
		{
			NeedsUpdate = true;
		}
		
		//-----------------------------------------------------------------------
		public string TextOn
		{
			get => throw new NotSupportedException("The TextOn property getter of the toggle switch view is not supported.");
		}
		
		//-----------------------------------------------------------------------
		public string TextOff
		{
			get => throw new NotSupportedException("The TextOff property getter of the toggle switch view is not supported.");
		}
		
		//-----------------------------------------------------------------------
		public override void UpdateNativeView()
		{
			// Holding the read lock keeps the model value and style consistent while SetValue and
			// ApplyStyle run; the finally block releases it even if either one throws.
			switchModel.AcquireReadLock();
			try
			{
				SetValue(switchModel.Value);
				ApplyStyle();
			}
			finally 
			{
				switchModel.ReleaseReadLock();
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (valueSetQueue != null)
				{
					valueSetQueue.Dispose();
					valueSetQueue = null;
				}
			}
			
			base.Dispose(disposing);
		}

	}
}
