/*
 * Wraps a native Android Button for a core button model. Clicks log an analytics event and then
 * invoke the base Click, while text and style updates are posted to the current context's UI
 * thread. Load rebuilds the native button if none exists, and Dispose unhooks the click handler
 * before the base cleanup. Image source and alternate text are accepted but ignored.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Extensions;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Play.Droid.Activities;
using Unity;
using bindings = Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Play.Droid.Views
{
  public class QViewButton : Cyvator.qdex.Core.Views.QViewButtonBase
  {
    #region Constants

    /// <summary>
    /// The corner radius ApplyStyle uses when rounded corners are chosen; square borders pass 0.
    /// </summary>
    private const float DefaultCornerRadius = 8f;

    #endregion

    #region Members
    private readonly IQModelButton modelButton;
    private Button button;
    #endregion

    #region Properties

    public override string EntityName => "Button";

    #endregion

    #region Constructors

    [Unity.InjectionConstructorAttribute]
    public QViewButton(bindings.IQButton model) : base(model)
    {
      this.modelButton = model as IQModelButton;
      this.Initialize();
    }
    #endregion

    #region Methods

    private void Initialize()
    {
      this.button = new Button(QAndroidContext.CurrentContext)
      {
        ContentDescription = modelButton.Name,
      };

      this.button.Click += ButtonClickHandler;
      // Assigning NativeView hands the button to the base class as the platform view.
      this.NativeView = this.button;
    }

    /// <summary>
    /// The analytics event is enqueued before Click runs, and ModuleId is null when no document is
    /// current.
    /// </summary>
    private void ButtonClickHandler(object sender, EventArgs e)
    {
      // track event for activity logging
      QContext.Container.Resolve<IQAnalyticsManager>().Enqueue(new QClientAnalyticsEvent
      {
        ModuleId = QContext.CurrentDocument?.LearningModuleId,
        ViewName = QDocumentReadingActivity.GetViewName(),
        Action = QAnalyticsEventAction.Click.ToString(),
        Entity = this.ModelName
      });

      this.Click();
    }


    protected override void SetText(string text)
    {
      if (this.button != null)
      {
        // Text may be set from any thread, so the assignment is posted to the UI thread; nothing
        // happens while no button exists.
        QAndroidContext.CurrentContext.RunOnUiThread(() => this.button.Text = text);
      }
    }

    protected override void SetImageSource(string imageSource)
    {
    }

    protected override void SetAlternateText(string text)
    {
    }

    public override void ApplyStyle()
    {
      // UseNativeStyles defaults to false, so custom styling applies unless the style explicitly
      // asks for the native look.
      if (!this.Style.GetStyle(QStyleKey.UseNativeStyles, false) && this.button != null)
      {
        QAndroidContext.CurrentContext.RunOnUiThread(() =>
        {
          // background color
          QColor color;
          if (this.Style.TryGetStyle(QStyleKey.BackgroundColor, out color))
          {
            // SrcAtop tints the existing background drawable with the colour while keeping its
            // shape and transparency.
            this.button.Background.SetColorFilter(color.ToColor(), PorterDuff.Mode.SrcAtop);
          }

          // font color
          if (this.Style.TryGetStyle(QStyleKey.ForegroundColor, out color))
          {
            this.button.SetTextColor(color.ToColor());
          }

          // border color
          QColor borderColor;
          float borderSize;
          // A border is drawn only when both colour and thickness are set; either one alone leaves
          // the border unchanged.
          if (this.Style.TryGetStyle(QStyleKey.BorderColor, out borderColor) && this.Style.TryGetStyle(QStyleKey.BorderThickness, out borderSize))
          {
            bool roundedCorners;
            // When SquareBorder is missing, roundedCorners stays false and square corners are used.
            roundedCorners = !this.Style.GetStyle(QStyleKey.SquareBorder, true);
            this.button.ApplyBorder(borderColor, borderSize, roundedCorners ? QViewButton.DefaultCornerRadius : 0);
          }

          // font size, in android your point size is negative for some reason.
          var formatting = this.SetFontSize(default(QFormatting));
          // Example: a formatted FontSize of -14 becomes a TextSize of 14.
          this.button.TextSize = -formatting.FontSize;
        });
      }
    }

    public override void Load()
    {
      base.Load();

      // The native button is recreated only when it is missing, so repeated Load calls do not
      // stack click handlers.
      if (this.button == null)
      {
        Initialize();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (this.button != null)
      {
        this.button.Click -= ButtonClickHandler;
      }

      base.Dispose(disposing);
    }
    #endregion
  }
}
