/*
 * Wraps an Android SeekBar as a slider whose integer progress from 0 to 10000 maps linearly onto a
 * float range from min to max. SetMinMaxValue turns a model value into progress, user drags turn
 * progress back into Value, and releasing the thumb enqueues an analytics event. Touches on the
 * slider stop the view pager from taking over the drag. After each native view update, a delayed
 * runnable enlarges the slider's touch area, and a message counter ensures that only the latest
 * request acts.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Play.Droid.Activities;
using Cyvator.qdex.Play.Droid.Pager;
using Unity;

namespace Cyvator.qdex.Play.Droid.Views
{
    public class QViewSlider : QViewSliderBase
    {
        private SeekBar slider;
        /// <summary>
        /// This is the number of progress steps. Over a range of 0 to 1, one step equals 0.0001.
        /// </summary>
        private const int SEEKBAR_MAX_RESOLUTION = 10000;
        /// <summary>
        /// The last progress value seen, compared on each change so that Value is not assigned
        /// again when nothing moved.
        /// </summary>
        private int progress;
        private float minValue;
        private float maxValue;
        /// <summary>
        /// This counter is incremented on each update, and a delayed runnable acts only if its
        /// number still matches.
        /// </summary>
        private int messageNum;
        /// <summary>
        /// The slider height recorded the first time the touch area was enlarged.
        /// </summary>
        private int sliderHeight;

        public override string EntityName => "Slider";

        [Unity.InjectionConstructor]
        public QViewSlider(IQSlider model) : base(model)
        {
            progress = 0;
            minValue = 0.0f;
            maxValue = 1.0f;
            messageNum = 0;
            InitializeSlider();

            QDocumentReadingActivity activity = QAndroidContext.CurrentContext as QDocumentReadingActivity;
            if (activity != null)
            {
                activity.OnDeviceOrientationChanged += DocumentReadingActivity_OnDeviceOrientationChanged;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the slider makes any pending delayed runnable skip its work, because it
            // checks for a null slider.
            if (slider != null)
            {
                slider.ProgressChanged -= SliderOnProgressChanged;
                slider.StopTrackingTouch -= SliderOnStopTrackingTouch;
                slider.Touch -= Slider_Touch;
                slider = null;
            }

            QDocumentReadingActivity activity = QAndroidContext.CurrentContext as QDocumentReadingActivity;
            if (activity != null)
            {
                activity.OnDeviceOrientationChanged -= DocumentReadingActivity_OnDeviceOrientationChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from the constructor, and again from Load when Dispose has cleared the slider.
        /// </summary>
        private void InitializeSlider()
        {
            slider = new SeekBar(QAndroidContext.CurrentContext);
            slider.Max = SEEKBAR_MAX_RESOLUTION;

            slider.ProgressChanged += SliderOnProgressChanged;
            slider.StopTrackingTouch += SliderOnStopTrackingTouch;
            slider.Touch += Slider_Touch;

            NativeView = slider;
        }

        private void DocumentReadingActivity_OnDeviceOrientationChanged(object sender, Android.Content.Res.Orientation e)
        {
            NeedsUpdate = true;
        }

        private void SliderOnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs progressChangedEventArgs)
        {
            // SetMinMaxValue updates the cached progress before it sets slider.Progress, so the
            // event this causes sees equal values and does not reassign Value. A user drag to 2500
            // over the range 10 to 20 gives 10 + 10 × 0.25 = 12.5.
            if (slider.Progress != progress)
            {
                progress = slider.Progress;
                Value = (minValue + (maxValue - minValue) * ((float)slider.Progress / (float)SEEKBAR_MAX_RESOLUTION));
            }
        }

        private void SliderOnStopTrackingTouch(object o, SeekBar.StopTrackingTouchEventArgs stopTrackingTouchEventArgs)
        {
            // The user has completed his interaction so fire off the analytic event
            QContext.Container.Resolve<IQAnalyticsManager>().Enqueue(new QClientAnalyticsEvent()
            {
                ModuleId = QContext.CurrentDocument?.LearningModuleId,
                ViewName = QDocumentReadingActivity.GetViewName(),
                Action = QAnalyticsEventAction.Adjust.ToString(),
                Entity = this.ModelName,
                Value = this.GetValue().ToString()
            });
        }

        void Slider_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            var action = e.Event.Action;

            // On Down and Move, the pager is asked not to intercept, so a horizontal drag moves
            // the thumb instead of turning the page.
            switch (action)
            {
                case Android.Views.MotionEventActions.Down:
                case Android.Views.MotionEventActions.Move:
                    var vp = QContext.ViewPager as QViewPager;
                    if (vp != null)
                    {
                        vp.RequestDisallowInterceptTouchEvent(true);
                    }
                    break;
            }

            // Handled stays false so that the SeekBar still processes the touch itself.
            e.Handled = false;
        }

        private void IncreaseTouchArea(int msgNum)
        {
            if (slider != null)
            {
                var parent = slider.Parent as Android.Views.View;
                if (parent != null)
                {
                    // The runnable runs 1000 ms later on the parent view's message queue.
                    parent.PostDelayed(new Java.Lang.Runnable(() =>
                        {
                            try
                            {
                                // sync is static, so this lock is shared by every slider instance.
                                lock (sync)
                                {
                                    // If UpdateNativeView has run again in the meantime,
                                    // messageNum has moved on and this older request does nothing.
                                    if (slider != null && msgNum == messageNum)
                                    {
                                        // The hit rect is taken before the bounds grow, so the
                                        // touch delegate covers the slider's rect as it was at
                                        // that point.
                                        Rect hitRect = new Rect();
                                        slider.GetHitRect(hitRect);
                                        int currentHeight = slider.Bottom - slider.Top;
                                        // After one expansion, the height no longer equals the
                                        // recorded height, so the expansion is not applied a
                                        // second time. For a 40 px slider, 22 px is added both
                                        // above and below.
                                        if (sliderHeight == 0 || currentHeight == sliderHeight)
                                        {
                                            sliderHeight = currentHeight;
                                            slider.Top -= (int)(0.55f * currentHeight);
                                            slider.Bottom += (int)(0.55f * currentHeight);
                                            parent.TouchDelegate = new Android.Views.TouchDelegate(hitRect, slider);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                QLog.LogException(this, e, QLogLevel.Warning);
                            } }), 1000);
                }
            }
        }

        public override void ApplyStyle()
        {
        }

        public override void Load()
        {
            base.Load();

            if (slider == null)
            {
                InitializeSlider();
            }
        }

        public override void UpdateNativeView()
        {
            base.UpdateNativeView();
            // Each update takes a new message number under the shared lock and schedules the
            // touch-area expansion for it.
            lock (sync)
            {
                IncreaseTouchArea(++messageNum);
            }
        }

        protected override float GetValue()
        {
            // This is the inverse of SetMinMaxValue: progress 5000 over the range -1 to 1 gives 0.
            return ((progress / (float)SEEKBAR_MAX_RESOLUTION) * (maxValue - minValue)) + minValue;
        }

        protected override void SetMinMaxValue(float min, float max, float value)
        {
            minValue = min;
            maxValue = max;

            // For example, the range 0 to 50 with value 20 gives 0.4 × 10000 = 4000.
            progress = (int)Math.Round(((double)(value - minValue) / (double)(maxValue - minValue)) * SEEKBAR_MAX_RESOLUTION);
            slider.Progress = progress;
        }

        private static readonly object sync = new object();
    }
}
