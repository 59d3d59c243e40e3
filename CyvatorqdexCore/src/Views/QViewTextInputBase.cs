/*
 * Binds a text input model to a native editable control supplied by subclasses. Model text or
 * placeholder changes set NeedsUpdate only when they differ from what the control shows.
 * UpdateNativeView then copies the placeholder and text under the model's read lock, and
 * separately reapplies style when StyleNeedsUpdate is set. Assigning Text raises OnTextChanged
 * through textChangedQueue, using the text read back from the control.
 */
using System;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Views
{
	//-----------------------------------------------------------------------
	public abstract class QViewTextInputBase : QView, IQViewTextInput
	{
		protected const string entityName = "TextInput";
		
		private Action TextChangedAction;
		protected IQTextInput textInputModel;

		private QSenderQueue textChangedQueue;
		
		protected abstract string GetText();
		protected abstract void SetText(string text);
		protected abstract string GetPlaceholderText();
		protected abstract void SetPlaceholderText(string placeholder);
		protected abstract void ClearStylingAttributes();
		protected abstract void SetDefaultStylingAttributes();
		protected abstract void ApplyStylingAttributes();
		protected static readonly QColor DefaultBorderColor = QColor.DimGray;
		
		//-----------------------------------------------------------------------
		protected QViewTextInputBase(Cyvator.qdex.Core.Bindings.IQTextInput model)
			:base(model)
		{
			// Initialize runs before textInputModel is assigned; it only builds the queue and the
			// action, and the action reads Text when it is invoked.
			Initialize ();
			OnPlaceholderTextChanged = null;
			textInputModel = model;
		}


		//-----------------------------------------------------------------------
		private void Initialize()
		{
			textChangedQueue = new QSenderQueue(60);
			TextChangedAction = () =>
				{
					if (OnTextChanged != null) 
						OnTextChanged(Text);
				};
		}
		
		
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<string> OnTextChanged;
		//-----------------------------------------------------------------------
		public string Text
		{
			get
			{
				return GetText();
			}
			set
			{
				DoPropertyEvent(TextChangedAction, textChangedQueue, "Text");
			}
		}
		
		//-----------------------------------------------------------------------
		public void TextChanged(string text)
		{
			// Comparing against the control's current text means a model change the control
			// already shows schedules no refresh.
			if (text != Text)
				NeedsUpdate = true;
		}
		
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<string> OnPlaceholderTextChanged;
		//-----------------------------------------------------------------------
		public string PlaceholderText
		{
			get
			{
				return GetPlaceholderText();
			}
			set
			{
				SetPlaceholderText(value);
			}
		}
		
		public void PlaceholderTextChanged(string placeholder)
		{
			if (placeholder != PlaceholderText)
				NeedsUpdate = true;
		}
		
		//-----------------------------------------------------------------------
		public bool IsMultiline
		{
			get => throw new NotSupportedException("The multiline property of the text input view is not supported.");
		}

		//-----------------------------------------------------------------------
		protected bool GetMultiline()
		{
			// Multiline is assumed when no model is bound.
			return textInputModel == null || textInputModel.IsMultiline;
		}
		
		//-----------------------------------------------------------------------
		public bool SpellCheck
		{
			get => textInputModel.SpellCheck;
		}

		//-----------------------------------------------------------------------
		public override void UpdateNativeView()
		{
			
			if (textInputModel != null)
			{
				// Content and style are refreshed independently, each under its own read lock, so
				// a style-only change does not reset the text and a text-only change does not
				// restyle.
				if (NeedsUpdate)
				{
					textInputModel.AcquireReadLock();
					try 
					{
						// The placeholder is set before the text; both come from the same locked
						// read of the model.
						SetPlaceholderText(textInputModel.PlaceholderText);
						SetText(textInputModel.Text);
					}
					finally
					{
						textInputModel.ReleaseReadLock();
					}
				}
				
				if (StyleNeedsUpdate)
				{
					textInputModel.AcquireReadLock();
					try
					{
						ApplyStyle ();
					}
					finally
					{
						textInputModel.ReleaseReadLock();
					}
				}

			}
		}

		//-----------------------------------------------------------------------
		public override void ApplyStyle()
		{
			// Clearing first, then applying defaults, then the styling attributes keeps earlier
			// styling from carrying into the new style.
			ClearStylingAttributes ();
			SetDefaultStylingAttributes ();
			ApplyStylingAttributes ();
		}
		
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The queue is disposed once and set to null, so a repeated Dispose skips it.
				if (textChangedQueue != null)
				{
					textChangedQueue.Dispose();
					textChangedQueue = null;
				}
			}
			
			base.Dispose(disposing);
		}
		
		
	}
}
