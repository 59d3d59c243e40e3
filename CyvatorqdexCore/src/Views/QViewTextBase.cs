/*
 * Shows a formatted text model in a native text control whose primitive operations subclasses
 * provide. A model change only sets NeedsUpdate. UpdateNativeView then calls ApplyStyle under the
 * model's read lock, which pushes the plain text, resets spans and default styling, builds one
 * formatting from the view style, and merges it into each of the model's spans in order. Text
 * reads from the model, but writes go straight to the native control through SetText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Views
{
	//-----------------------------------------------------------------------
	public abstract class QViewTextBase : QView, IQViewText
	{
		protected const string entityName = "TextField";
		
		private IQText textModel;
		private float? screenDensity = null;
		
		protected abstract void SetText(string text);
		protected abstract void ClearSpans();
		protected abstract void SetDefaultStylingAttributes();
		protected abstract void ApplySpan(int start, IQFormattedSpan span);
		protected abstract float GetDefaultDensityIndependentFontSize();
		
		//-----------------------------------------------------------------------
		protected float ScreenDensity
		{
			get
			{
				// Reads the device screen density on first use and caches it for the life of the
				// view.
				if (screenDensity == null)
					screenDensity = (float)QContext.Device.ScreenDensity;
				return (float)screenDensity;
			}
		}
		
		//-----------------------------------------------------------------------
		protected QViewTextBase(Cyvator.qdex.Core.Bindings.IQText model)
			: base(model)
		{
			textModel = model;
			OnFullTextChanged = null;
		}

		//-----------------------------------------------------------------------
		
		private void ApplySpans(IList<IQFormattedSpan> formatSpans, QFormattedSpan styleSpan)
		{
			// Walks the spans in order with a running offset. For example, spans of length 3 and 5
			// are applied at offsets 0 and 3, each after being merged with the style span over its
			// own length.
			int offset = 0;
			foreach (IQFormattedSpan textSpan in formatSpans)
			{
				IQFormattedSpan newSpan = textSpan.Merge(textSpan.Length, styleSpan);
				ApplySpan(offset, newSpan);
				offset += newSpan.Length;
			}
		}
		
		//-----------------------------------------------------------------------
		public event QValueChangedHandler<QFormattedText> OnFullTextChanged;
		//-----------------------------------------------------------------------
		public string Text
		{
			get { return textModel.FullText.Text; }
			set { SetText(value); }
		}
		
		//-----------------------------------------------------------------------
		public QFormattedText FullText
		{
			get { return textModel.FullText; }
		}
		
		//-----------------------------------------------------------------------
		public void FullTextChanged(QFormattedText text)
		{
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
			return textModel == null || textModel.IsMultiline;
		}
		
		//-----------------------------------------------------------------------
		public override void UpdateNativeView()
		{
			if (textModel != null)
			{
				textModel.AcquireReadLock();
				try 
				{
					ApplyStyle();
				}
				finally
				{
					textModel.ReleaseReadLock();
				}
			}
		}
		
		//-----------------------------------------------------------------------
		public override void ApplyStyle()
		{
			// The order matters: the text goes in first, then old spans are cleared and defaults
			// restored, so the spans applied below start from a clean control.
			this.Text = textModel.FullText.Text;
			ClearSpans();
			SetDefaultStylingAttributes ();
			
			QFormatting formatting = new QFormatting();
			// When UseNativeStyles is set, this block is skipped and an empty QFormatting is
			// merged into the spans.
			if (Style.GetStyle<bool>(QStyleKey.UseNativeStyles, false) == false)
			{
				if (Style.GetStyle<bool>(QStyleKey.Bold, false))
						formatting.Styles |= QFormattingStyle.Bold;
				if (Style.GetStyle<bool>(QStyleKey.Italic, false))
						formatting.Styles |= QFormattingStyle.Italic;	

				string fontName;
				bool gotFontName = Style.TryGetStyle<string>(QStyleKey.FontName, out fontName);
				// A name such as .ttf has an empty name without its extension and is rejected
				// below, as is a missing or empty font name.
				string noExtName = Path.GetFileNameWithoutExtension (fontName);
				
				if (gotFontName && !string.IsNullOrEmpty(fontName) && !string.IsNullOrEmpty (noExtName))
				{
					formatting.Font = fontName;			
					formatting.Styles |= QFormattingStyle.Font;				
				}

				formatting = SetFontSize(formatting);
		
				if (Style.GetStyle<bool>(QStyleKey.Underline, false))
						formatting.Styles |= QFormattingStyle.Underline;
				if (Style.GetStyle<bool>(QStyleKey.Superscript, false))
						formatting.Styles |= QFormattingStyle.Superscript;
				if (Style.GetStyle<bool>(QStyleKey.Subscript, false))
						formatting.Styles |= QFormattingStyle.Subscript;
				QColor fgColor = QColor.Transparent;
				// Foreground color is set only when the style defines one; otherwise the
				// Foreground flag stays off.
				if (Style.TryGetStyle<QColor>(QStyleKey.ForegroundColor, out fgColor))
				{
					formatting.ForegroundColor = fgColor;
					formatting.Styles |= QFormattingStyle.Foreground;
				}
			}
			
			ApplySpans(FullText.Spans, new QFormattedSpan(Text.Length, formatting));
		}
	}
}
