/*
 * Serves as the base for views bound to a model. Load hooks HandleUIUpdate into the UI update
 * timer for the current view pager and marks the view and its style dirty. Each timer tick then
 * redraws only when a flag is set, and clears both flags afterwards. Unload removes the timer
 * hook, unbinds the model and disposes the native view. A view helper resolved from the container
 * is shared by all views for visibility updates.
 */
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Core.Style;
using System;
using Cyvator.qdex.Core.Timing;
using Unity;

namespace Cyvator.qdex.Core.Views
{
    public abstract class QView : QBindable, IQView
    {
        protected IQBindable boundModel;

        /// <summary>
        /// Shared by every view; while no IQViewHelper is registered it stays null and each new
        /// view retries, and once resolved it is kept.
        /// </summary>
        private static IQViewHelper helper;
        public const float PHONE_MARGIN_FACTOR = 0.5f;
        /// <summary>
        /// Negative, matching SetFontSize, which treats a negative style entry as the absolute
        /// size.
        /// </summary>
        private const float DEFAULT_ABSOLUTE_FONT_SIZE = -18f;
		private Dictionary<string, object> kvmap;
 
        public abstract void ApplyStyle();
        public abstract string EntityName { get; }
        public abstract void UpdateNativeView();

        protected QView(IQBindable model)
        {
            boundModel = model;

            if (helper == null)
            {
                if (QContext.Container.IsRegistered(typeof(IQViewHelper)))
					helper = QContext.Container.Resolve<IQViewHelper>();
                else
                    helper = null;
            }
        }

        public IDisposable NativeView { get; protected set; }

        public IQStyleSetReader Style { get; set; }

		/// <summary>
		/// Created on first read, so a view that never uses it allocates no dictionary.
		/// </summary>
		public Dictionary<string, object> KVMap 
		{
			get 
			{
				if (kvmap == null)
					kvmap = new Dictionary<string, object> ();

				return kvmap;
			}
		}

        /// <summary>
        /// Only sets the flag; the redraw happens on the next timer tick through HandleUIUpdate.
        /// </summary>
        public override void StyleChanged()
        {
            StyleNeedsUpdate = true;
        }

        public virtual void Load()
        {
            if (QContext.UIUpdateTimer != null)
            {
                // Unload removes the delegate using whatever QContext.ViewPager is at that moment,
                // so the two calls pair up only while the pager has not changed.
                QContext.UIUpdateTimer.AddUIUpdateDelegateForPager(QContext.ViewPager, HandleUIUpdate);
            }
            
            // Initialize the model /view as dirty
            NeedsUpdate = true;
            // Without these flags the first timer tick would skip the view and nothing would be
            // drawn.
            StyleNeedsUpdate = true;
        }

        public virtual void Unload()
        {
            if (QContext.UIUpdateTimer != null)
            {
                QContext.UIUpdateTimer.RemoveUIUpdateDelegateForPager(QContext.ViewPager, HandleUIUpdate);
            }

            if (boundModel != null)
            {
                // Unbinds before disposing; clearing boundModel makes FindView stop matching and
                // makes ModelName fall back to EntityName.
                QViewFactory.UnbindView(this, boundModel);
                boundModel = null;
            }

            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// boundModel is cleared only when a native view existed; Unload clears it itself before calling
        /// this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (NativeView != null)
                {
                    NativeView.Dispose();
                    NativeView = null;
                    boundModel = null;
                }
            }
        }

        public bool NeedsUpdate { get; protected set; }

        public bool StyleNeedsUpdate { get; protected set; }

        /// <summary>
        /// Falls back to EntityName when there is no model or its name is empty. If boundModel is not an
        /// IQModel, it also falls back to EntityName.
        /// </summary>
        public string ModelName => 
            boundModel == null ? EntityName : (boundModel as IQModel)?.Name is var name && !string.IsNullOrEmpty(name) ? name : EntityName;

        private void HandleUIUpdate()
        {
            // Visibility is refreshed only for style changes, and before UpdateNativeView; both
            // flags are then cleared, so later ticks do nothing until something marks the view
            // dirty again.
            if (NeedsUpdate || StyleNeedsUpdate)
            {
                if (StyleNeedsUpdate)
                {
                    UpdateVisibility();
                }
                UpdateNativeView();
                NeedsUpdate = false;
                StyleNeedsUpdate = false;
            }
        }

        protected virtual void UpdateVisibility()
        {
            if (helper != null)
            {
                helper.UpdateVisibility(this);
            }
        }

        /// <summary>
        /// Matches by reference to the bound model only; being virtual, it lets subclasses search
        /// further.
        /// </summary>
        public virtual IQView FindView(IQBindable model)
        {
            if (model == boundModel)
                return this;
            return null;
        }

        /// <summary>
        /// Requires Style to be set. It multiplies the FontSize entries in order and stops after
        /// the first negative one, which is the absolute size. For example, 1.2, 0.5, -16 and 2
        /// give -9.6, and the 2 is ignored. The app's scale step then multiplies the result by 0.9
        /// or 1.1 per step: a step of -2 turns -9.6 into -7.776.
        /// </summary>
        public QFormatting SetFontSize(QFormatting styleFormatting)
        {
            //read absolute FontSize
            List<float> allFontSizes = new List<float>();
            //try to read absolute FontSize
            if (Style.TryGetAllStyles<float>(QStyleKey.FontSize, out allFontSizes) && allFontSizes.Count > 0)
            {
                //multiply with all relative FontSizes to calc it
                float absoluteFontSize = 1;
                foreach (float eachScale in allFontSizes)
                {
                    absoluteFontSize *= eachScale;
                    if (eachScale < 0)
                        break;//stop after absolute value
                }
                styleFormatting.FontSize = absoluteFontSize;
                styleFormatting.Styles |= QFormattingStyle.FontSize;
            }
            else//use a default absolute FontSize
            {
                // The error is logged and drawing continues with the default size.
                QLog.DebugException(this, new QException(string.Format(CoreResources.DefaultAbsoluteFontSizeNotAvailable)), QLogLevel.Error);
                styleFormatting.FontSize = DEFAULT_ABSOLUTE_FONT_SIZE;
                styleFormatting.Styles |= QFormattingStyle.FontSize;
            }

            //use relative font size to change font size progressively
            sbyte fontDeltaStep = QLocalStateManager.Instance.CurrentAppState.ModuleFontSizeScaleFactor;
            // A scale step of 0 leaves the style-derived size unchanged.
            if (fontDeltaStep == 0)
                return styleFormatting;

            if (fontDeltaStep < 0)//shrink progressively
            {
                float newFontSize = styleFormatting.FontSize;
                for (int i = 0; i < -fontDeltaStep; i++)
                    newFontSize *= 0.9f;
                styleFormatting.FontSize = newFontSize;
            }
            else
            {
                float newFontSize = styleFormatting.FontSize;
                for (int i = 0; i < fontDeltaStep; i++)
                    newFontSize *= 1.1f;
                styleFormatting.FontSize = newFontSize;
            }

            return styleFormatting;
        }
    }
}
