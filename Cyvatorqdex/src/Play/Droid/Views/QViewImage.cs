using System;
using System.Threading;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Play.Droid.Activities;
using Unity;
using bindings = Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Play.Droid.Views
{
  public class QViewImage : Cyvator.qdex.Core.Views.QViewImageBase
  {
    private int width;

    private QImageView image;
    private EventHandler tapGestureRecognizer;

    #region Properties

    public override string EntityName => "Image";

    #endregion

    #region Constructors

    [Unity.InjectionConstructorAttribute]
    public QViewImage(bindings.IQImage model) : base(model)
    {
      this.width = 0;
      // Only when inspect is enabled does a tap open the full-screen modal; Tap() runs on every
      // tap.
      this.tapGestureRecognizer = (sender, e) =>
      {
        this.Tap();

        if (this.InspectEnabled)
        {
          // The handler is detached before the modal launches so repeated taps cannot open a
          // second modal.
          this.image.Click -= this.tapGestureRecognizer;

          // track event for activity logging
          QContext.Container.Resolve<IQAnalyticsManager>().Enqueue(new QClientAnalyticsEvent
          {
            ModuleId = QContext.CurrentDocument?.LearningModuleId,
            ViewName = QDocumentReadingActivity.GetViewName(),
            Action = QAnalyticsEventAction.Click.ToString(),
            Entity = this.ModelName
          });

          var modalIntent = new Android.Content.Intent(QAndroidContext.CurrentContext, typeof(QModalActivity));
          modalIntent.PutExtra(QModalActivity.INTENT_KEY_INT_MODAL_TYPE, QModalActivity.ModalType.IMAGE);
          modalIntent.PutExtra(QModalActivity.INTENT_KEY_STRING_MODAL_DESCRIPTOR, this.GetImageSource());
          QAndroidContext.CurrentContext.StartActivity(modalIntent);

          // Hacky way to ensure that we don't end up event firing the modal before it loads.
          // We don't want the user to be able to click the same view and trigger another modal.
          Task.Run(async () =>
          {
            // Reattached after 500 ms on a background thread; a failure is logged, leaving the
            // image untappable.
            await Task.Delay(500);

            try
            {
              this.image.Click += this.tapGestureRecognizer;
            }
            catch (Exception ex)
            {
              QLog.LogException(this, ex);
            }
          });
        }
      };
    }

    /// <summary>
    /// Passes a null model to the injection constructor, then builds the native view at once.
    /// </summary>
    public QViewImage(string imageSource, string alternateText) : this(null)
    {
      this.Initialize(imageSource, alternateText);
    }

    #endregion

    #region Methods

    private void Initialize(string imageSource, string alternateText)
    {
      // Initialize the native view.
      if (this.image == null)
      {
        this.image = new QImageView(imageSource, alternateText);
        this.image.Click += this.tapGestureRecognizer;
      }

      this.NativeView = this.image;
    }

    public override void ApplyStyle()
    {
      if (this.image != null)
      {
        // We want to call set image only if the width has changed. This is so that we don't call it more than
        // once in our flow. The reason for it being called so maybe more than once is because the flow we are
        // doing is that we 1) use image dimension to render the page and get the width, and then 2) use the width
        // to load the image. So we don't want to do step 2 for every single potential system event.
        var width = this.image.GetWidth();
        // Width 0 means no image has been set yet; otherwise only a change in width reloads, for
        // example 0 then 320 then 320 loads once.
        if ((this.width == 0) || (this.width != width))
        {
          this.width = width;

          // Do these outside of the UI Thread.
          // As this UI Thread will still get frozen if the the image is too large. Other platforms will
          // only freeze momentarily.
          Task.Run(() => this.image.SetImage());
        }
      }
    }

    public override void Load()
    {
      base.Load();

      // Initialize native view if it hasn't been done yet.
      if (this.image == null)
      {
        this.Initialize(this.GetImageSource(), this.GetAlternateText());
      }
    }

    public override void Unload()
    {
      // Unsubscribe from the gesture recognizer
      if (this.image != null)
      {
        // Unsubscribing twice is harmless because removing a handler that is not attached does
        // nothing.
        this.image.Click -= this.tapGestureRecognizer;
      }

      base.Unload();
    }

    protected override void UpdateImage(string imageSource, string alternateText)
    {
      if (this.image != null)
      {
        // Updates may come from any thread, so they are marshalled onto the UI thread.
        QAndroidContext.CurrentContext.RunOnUiThread(() =>
        {
          this.image.UpdateImage(imageSource, alternateText);
        });
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unsubscribe from the gesture recognizer
        if (this.image != null)
        {
          this.image.Click -= this.tapGestureRecognizer;
        }
      }

      base.Dispose(disposing);
    }
    #endregion

  }
}
