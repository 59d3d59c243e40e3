/*
 * Builds an Android video player with an overlay of playback controls and keeps it in step with
 * the model's source, seek request and playback state. Load stacks a VideoView, a half-transparent
 * darkening layer, a seek bar, a play icon and a time label in one RelativeLayout, with every
 * overlay part hidden at first. UpdateVideo hands a changed source to the player and clears
 * videoPrepared. HandleVideoPrepared then sizes the view, sets the seek range, sets that flag and
 * calls UpdateVideoState, which applies any pending seek and the model State through PlayVideo,
 * PauseVideo or StopVideo. Those three methods do nothing until the video is prepared; when they
 * run, they log an analytics event and refresh the overlay. Taps toggle playback, completion
 * rewinds and can loop, and Unload stops playback and forgets the source so the next UpdateVideo
 * loads it again.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;
using Unity;
using TimeSpan = System.TimeSpan;

using Android.Media;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Play.Droid.Activities;
using SeekBar = Android.Widget.SeekBar;
using Double = System.Double;
using Uri = Android.Net.Uri;
using Object = Java.Lang.Object;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// The view that displays a video element on Android. It hosts a VideoView together with
    /// an overlay of playback controls (darkening layer, play icon, seek bar and time label).
    /// <seealso cref="IQViewGroupAndroid"/>
    /// <seealso cref="QViewVideoBase"/>
    /// <seealso cref="VideoView"/>
    /// </summary>
    public partial class QViewVideo : QViewVideoBase, IQViewGroupAndroid
    {
        /// <summary>
        /// Becomes the NativeView; UpdateChildrenWidths sets its height from its width, so the
        /// overlay children are sized along with the video.
        /// </summary>
        private RelativeLayout videoContainer;
        private VideoView videoPlayer;
        private global::Android.Widget.SeekBar seeker;
        private TextView timeLabel;
        private View darkenLayer;
        private ImageView playIcon;

        /// <summary>
        /// The last source given to UpdateVideo, used to detect a change; Unload sets it to null so
        /// the same source is loaded again afterwards.
        /// </summary>
        private string videoSource;
        /// <summary>
        /// Set true only in HandleVideoPrepared and set false on a source change or Unload; play,
        /// pause, stop, seeking and Duration all check it first.
        /// </summary>
        private bool videoPrepared;
        /// <summary>
        /// Height divided by width, e.g. a 1920x1080 video gives 1080 / 1920 = 0.5625.
        /// </summary>
        private float aspectRatio = DEFAULT_ASPECT_RATIO;

        private IQAnalyticsManager analyticsManager;
        /// <summary>
        /// The manager is resolved from the container on first use and cached for every later
        /// analytics event.
        /// </summary>
        private IQAnalyticsManager AnalyticsManager
        {
            get
            {
                if (analyticsManager == null)
                {
                    analyticsManager = QContext.Container.Resolve<IQAnalyticsManager>();
                }
                return analyticsManager;
            }
        }

        /// <summary>
        /// Instantiates video view.
        /// </summary>
        /// <param name="model">Model that this view represents.</param>
        public QViewVideo(IQVideo model)
            : base(model)
        {
        }

        /// <summary>
        /// After this view is inflated, this method is invoked.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // Children are drawn in the order they are added, so the darkening layer covers the
            // video and the seek bar, icon and label sit above both.
            this.videoContainer = new RelativeLayout(QAndroidContext.CurrentContext);
            this.videoPlayer = new VideoView(QAndroidContext.CurrentContext);
            this.videoPlayer.Id = this.videoPlayer.GenerateViewIdCompat();
            this.videoPlayer.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            ((RelativeLayout.LayoutParams)this.videoPlayer.LayoutParameters).AddRule(LayoutRules.CenterInParent);
            this.videoContainer.AddView(this.videoPlayer);

            // These handlers are detached again in Dispose.
            this.videoPlayer.Prepared += HandleVideoPrepared;
            this.videoPlayer.Touch += HandleVideoTouch;
            this.videoPlayer.Completion += HandleVideoCompletion;

            this.darkenLayer = new View(QAndroidContext.CurrentContext);
            var color = QColor.Black.ToColor();
            // An alpha of 128 out of 255 makes the black layer about half transparent, so the
            // paused frame shows through.
            color.A = 128;
            this.darkenLayer.SetBackgroundColor(color);
            this.darkenLayer.Id = this.darkenLayer.GenerateViewIdCompat();
            var darkenLayerParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            darkenLayerParams.AddRule(LayoutRules.CenterInParent);
            this.darkenLayer.LayoutParameters = darkenLayerParams;
            this.videoContainer.AddView(this.darkenLayer);

            this.seeker = new SeekBar(QAndroidContext.CurrentContext);
            // The seek bar needs its id before the play icon and time label rules below refer to
            // it with Above.
            this.seeker.Id = this.seeker.GenerateViewIdCompat();
            var seekerParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            seekerParams.AddRule(LayoutRules.AlignParentBottom);
            this.seeker.LayoutParameters = seekerParams;
            this.videoContainer.AddView(this.seeker);

            this.seeker.ProgressChanged += HandleSeekbarProgressChanged;
            this.seeker.StopTrackingTouch += HandleStopTrackingTouch;

            this.playIcon = new ImageView(QAndroidContext.CurrentContext);
            var playDrawable = QAndroidContext.CurrentContext.GetDrawable(Resource.Drawable.play_icon);
            this.playIcon.SetImageDrawable(playDrawable);
            this.playIcon.Id = this.playIcon.GenerateViewIdCompat();
            // The icon fills the space from the top down to the seek bar, inset by 10 dip on each
            // side.
            var playParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            playParams.AddRule(LayoutRules.AlignParentTop);
            playParams.AddRule(LayoutRules.Above, this.seeker.Id);
            var playTextMargin = (int)this.MarginDipToPx(10);
            playParams.SetMargins(playTextMargin, playTextMargin, playTextMargin, playTextMargin);
            this.playIcon.LayoutParameters = playParams;
            this.videoContainer.AddView(this.playIcon);

            this.timeLabel = new TextView(QAndroidContext.CurrentContext);
            this.timeLabel.Id = this.timeLabel.GenerateViewIdCompat();
            var labelLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            labelLayout.AddRule(LayoutRules.Above, this.seeker.Id);
            this.timeLabel.LayoutParameters = labelLayout;
            // Placeholder text until UpdateTimeLabel first runs once the video is prepared.
            this.timeLabel.Text = "- / -";
            this.timeLabel.SetTextColor(QColor.White.ToColor());
            this.videoContainer.AddView(this.timeLabel);

            // The overlay stays hidden until UpdateControlsVisibility shows it for a video that is
            // not playing.
            this.darkenLayer.Visibility = ViewStates.Invisible;
            this.seeker.Visibility = ViewStates.Invisible;
            this.timeLabel.Visibility = ViewStates.Invisible;
            this.playIcon.Visibility = ViewStates.Invisible;

            this.NativeView = videoContainer;
        }

        /// <summary>
        /// Handles seeking by touch for analytics
        /// </summary>
        private void HandleStopTrackingTouch(object sender, SeekBar.StopTrackingTouchEventArgs stopTrackingTouchEventArgs)
        {
            // Logs one Seek event when the user lets go of the thumb, not one per progress step,
            // and none before the video is prepared.
            if (this.videoPrepared)
            {
                this.AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                {
                    ModuleId = QContext.CurrentDocument?.LearningModuleId,
                    ViewName = QDocumentReadingActivity.GetViewName(),
                    Action = QAnalyticsEventAction.Seek.ToString(),
                    Entity = this.ModelName,
                });
            }
        }

        /// <summary>
        /// Handle seeking from the slider bar
        /// </summary>
        private void HandleSeekbarProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Progress and Max are both in milliseconds, so progress goes straight to SeekTo. The
            // event also fires when PauseVideo and StopVideo set Progress in code, so those
            // assignments seek as well.
            if (videoPrepared)
            {
                this.videoPlayer.SeekTo(this.seeker.Progress);
                this.UpdateTimeLabel();
            }
        }

        /// <summary>
        /// When the video is complete, stop playing
        /// </summary>
        private void HandleVideoCompletion(object sender, EventArgs e)
        {
            // The Complete event is logged first; StopVideo then logs a Stop event as well,
            // because the position at the end is not zero.
            this.AnalyticsManager.Enqueue(new QClientAnalyticsEvent
            {
                ModuleId = QContext.CurrentDocument?.LearningModuleId,
                ViewName = QDocumentReadingActivity.GetViewName(),
                Action = QAnalyticsEventAction.Complete.ToString(),
                Entity = this.ModelName,
            });
            // StopVideo rewinds to zero and sets State to Stopped before DoDurationReached runs,
            // so a loop replays from the start.
            this.StopVideo();
            this.DoDurationReached();
            if (this.GetLoop())
            {
                this.PlayVideo();
            }
        }

        /// <summary>
        /// When the video is touched, stop or start it.
        /// </summary>
        private void HandleVideoTouch(object sender, View.TouchEventArgs e)
        {
            // Reacting only to the Up action makes one tap toggle once rather than again on Down
            // and Move; taps are ignored while controls are disabled.
            if (this.GetControlsEnabled() && (e.Event.Action == MotionEventActions.Up))
            {
                if (this.videoPlayer.IsPlaying)
                {
                    this.PauseVideo();
                }
                else
                {
                    this.PlayVideo();
                }
            }
        }

        /// <summary>
        /// Updates whether video controls are visible or not.
        /// </summary>
        private void UpdateControlsVisibility()
        {
            // The overlay shows only when the model makes controls visible and the video is not
            // playing, so starting playback always hides it.
            if ((this.GetControlsVisibility() == QVisibility.Visible) && !this.videoPlayer.IsPlaying)
            {
                this.darkenLayer.Visibility = ViewStates.Visible;
                this.seeker.Visibility = ViewStates.Visible;
                this.timeLabel.Visibility = ViewStates.Visible;
                this.playIcon.Visibility = ViewStates.Visible;
            }
            else
            {
                this.darkenLayer.Visibility = ViewStates.Invisible;
                this.seeker.Visibility = ViewStates.Invisible;
                this.timeLabel.Visibility = ViewStates.Invisible;
                this.playIcon.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Pauses the video.
        /// </summary>
        private void PauseVideo()
        {
            if (this.videoPrepared)
            {
                this.AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                {
                    ModuleId = QContext.CurrentDocument?.LearningModuleId,
                    ViewName = QDocumentReadingActivity.GetViewName(),
                    Action = QAnalyticsEventAction.Pause.ToString(),
                    Entity = this.ModelName,
                });
                this.videoPlayer.Pause();
                // Moves the seek bar to the paused position so the time label shows where playback
                // stopped.
                this.seeker.Progress = this.videoPlayer.CurrentPosition;
                this.UpdateTimeLabel();
                this.UpdateControlsVisibility();
                // State is updated last so that a later UpdateVideoState call repeats a pause
                // rather than the earlier state.
                this.State = QControlState.Paused;
            }
        }

        /// <summary>
        /// Starts the video.
        /// </summary>
        private void PlayVideo()
        {
            // The IsPlaying check stops a repeated request from logging a second Play event or
            // restarting the player.
            if (this.videoPrepared && !this.videoPlayer.IsPlaying)
            {
                this.AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                {
                    ModuleId = QContext.CurrentDocument?.LearningModuleId,
                    ViewName = QDocumentReadingActivity.GetViewName(),
                    Action = QAnalyticsEventAction.Play.ToString(),
                    Entity = this.ModelName,
                });
                this.videoPlayer.Start();
                this.UpdateControlsVisibility();
                this.State = QControlState.Running;
            }
        }

        /// <summary>
        /// Make the video seek to the beginning and pause.
        /// </summary>
        private void StopVideo()
        {
            if (this.videoPrepared)
            {
                // A Stop event is logged only when the video is not already at the start; stopping
                // a freshly prepared video at 0 ms logs nothing.
                if (this.videoPlayer.CurrentPosition != 0)
                {
                    this.AnalyticsManager.Enqueue(new QClientAnalyticsEvent
                    {
                        ModuleId = QContext.CurrentDocument?.LearningModuleId,
                        ViewName = QDocumentReadingActivity.GetViewName(),
                        Action = QAnalyticsEventAction.Stop.ToString(),
                        Entity = this.ModelName,
                    });
                }

                this.videoPlayer.Pause();
                // Rewinds to the start so the next PlayVideo begins at zero.
                this.videoPlayer.SeekTo(0);
                this.seeker.Progress = this.videoPlayer.CurrentPosition;
                this.UpdateTimeLabel();
                this.UpdateControlsVisibility();
                this.State = QControlState.Stopped;
            }
        }

        /// <summary>
        /// Updates time label according to current and total video time.
        /// </summary>
        private void UpdateTimeLabel()
        {
            // Example: progress 75000 and duration 3725000 give "00:01:15 / 01:02:05"; for a
            // 330000 ms video, the same progress gives "01:15 / 05:30".
            TimeSpan position = TimeSpan.FromMilliseconds(seeker.Progress);
            TimeSpan duration = TimeSpan.FromMilliseconds(videoPlayer.Duration);
            if (duration.Hours > 0)
            {
                timeLabel.Text = string.Format("{0:D2}:{1:D2}:{2:D2} / {3:D2}:{4:D2}:{5:D2}",
                                        position.Hours, position.Minutes, position.Seconds,
                                        duration.Hours, duration.Minutes, duration.Seconds);
            }
            else
            {
                timeLabel.Text = string.Format("{0:D2}:{1:D2} / {2:D2}:{3:D2}",
                                        position.Minutes, position.Seconds,
                                        duration.Minutes, duration.Seconds);
            }
        }

        /// <summary>
        /// Stops the video.
        /// </summary>
        public override void Unload()
        {
            if (this.videoPlayer != null)
            {
                // Only stops playback; the event handlers stay attached until Dispose.
                this.videoPlayer.StopPlayback();
            }
            // Clearing both fields makes the next UpdateVideo treat any non-null source as new and
            // prepare it again.
            this.videoPrepared = false;
            this.videoSource = null;
            base.Unload();
        }

        /// <summary>
        /// The view's Dispose method.
        /// </summary>
        /// <param name="disposing">Whether to dispose of resources</param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing. Handlers are detached before each native
            // view is disposed, so they are not called on a released view.
            if (disposing)
            {
                if (this.videoPlayer != null)
                {
                    this.videoPlayer.StopPlayback();
                    this.videoPlayer.Prepared -= HandleVideoPrepared;
                    this.videoPlayer.Completion -= HandleVideoCompletion;
                    this.videoPlayer.Touch -= HandleVideoTouch;
                    this.videoPlayer.Dispose();
                    this.videoPlayer = null;
                }

                if (this.seeker != null)
                {
                    this.seeker.ProgressChanged -= HandleSeekbarProgressChanged;
                    this.seeker.StopTrackingTouch -= HandleStopTrackingTouch;
                    this.seeker.Dispose();
                    this.seeker = null;
                }

                if (this.timeLabel != null)
                {
                    this.timeLabel.Dispose();
                    this.timeLabel = null;
                }

                if (this.darkenLayer != null)
                {
                    this.darkenLayer.Dispose();
                    this.darkenLayer = null;
                }

                if (this.playIcon != null)
                {
                    this.playIcon.Dispose();
                    this.playIcon = null;
                }
            }
            base.Dispose(disposing);
        }
     
        /// <summary>
        /// Handler to adjust video size when video's ready.
        /// </summary>
        public void HandleVideoPrepared(object sender, EventArgs e)
        {
            // Only a MediaPlayer sender is handled; any other sender leaves the view unprepared.
            MediaPlayer player = sender as MediaPlayer;
            if (player != null)
            {
                // Float division keeps the fraction, since integer division would give 0 for any
                // landscape video.
                aspectRatio = ((float)player.VideoHeight) / ((float)player.VideoWidth);
                UpdateChildrenWidths();
                int duration = player.Duration;
                // The seek bar range equals the duration in milliseconds, so one progress step is
                // one millisecond of video.
                seeker.Max = duration;
                // The flag must be set before UpdateVideoState, because PlayVideo, PauseVideo and
                // StopVideo do nothing while it is false.
                videoPrepared = true;
                this.UpdateTimeLabel();
                this.UpdateVideoState();
            }
        }

        /// <summary>
        /// Plays, pauses, resets time, whatever the model wants to do.
        /// </summary>
        private void UpdateVideoState()
        {
            // A pending seek from the model is applied once. ByPercent takes a fraction of the
            // duration, e.g. 0.25 of 200000 ms seeks to 50000 ms; ByTime converts seconds to
            // milliseconds.
            if (this.seekState == SeekingType.ByPercent)
            {
                this.videoPlayer.SeekTo((int)(this.videoPlayer.Duration * this.GetSeekPercent()));
                // A seek on a stopped video turns it into a paused one; otherwise StopVideo below
                // would rewind to zero and undo the seek.
                if (this.State == QControlState.Stopped)
                {
                    this.State = QControlState.Paused;
                }
            }
            else if (this.seekState == SeekingType.ByTime)
            {
                this.videoPlayer.SeekTo((int)(this.GetSeekTime() * 1000));
                if (this.State == QControlState.Stopped)
                {
                    this.State = QControlState.Paused;
                }
            }
            // Clearing the request keeps later calls, e.g. from UpdateVideo, from seeking again.
            this.seekState = SeekingType.None;
            // States other than these three change nothing in the player.
            switch (this.State)
            {
                case QControlState.Running:
                    this.PlayVideo();
                    break;
                case QControlState.Paused:
                    this.PauseVideo();
                    break;
                case QControlState.Stopped:
                    this.StopVideo();
                    break;
            }
        }

        /// <summary>
        /// Updates all children and resizes them.
        /// </summary>
        public void UpdateChildrenWidths()
        {
            // Keeps the height proportional to the width, using the default ratio of 0.75 until
            // the video is prepared. A negative MatchParent or WrapContent width is replaced by the
            // measured or screen width.
            videoContainer.LayoutParameters.Height = (int)(videoContainer.GetLayoutWidth() * aspectRatio);
        }

        /// <summary>
        /// Throws an exception. Videos cannot contain children.
        /// </summary>
        /// <param name="view">The child view to add</param>
        public void AddChild(IQView view)
        {
            // A video hosts only its own controls; it has no model children.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported; videos have no subviews.
        /// </summary>
        public IList<IQView> Children
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Applies this video view's style.
        /// </summary>
        public override void ApplyStyle()
        {
            //empty function, right now videos don't have a style
        }

        /// <summary>
        /// The duration of the video in seconds after the video sourcer has been loaded.
        /// Zero otherwise.
        /// </summary>
        protected override double Duration
        {
            get
            {
                if ((this.videoPlayer != null) && this.videoPrepared)
                {
                    // Player milliseconds are converted to seconds, e.g. 90500 gives 90.5.
                    return (this.videoPlayer.Duration)/ 1000f;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns the entity name for analytics, which is just the view name. This is because
        /// the attribute on view defines only the view, not the entity. Since a view can have multiple
        /// entities, the entities have to be defined higher by the model or whatever does the enqueuing.
        /// </summary>
        public override string EntityName
        {
            get
            {
                return "Video";
            }
        }

        /// <summary>
        /// Performs video update.
        /// </summary>
        /// <param name="source">Video source</param>
        /// <param name="alternateText">Text that replaces the video</param>
        /// <param name="videoState">If the video should play or not</param>
        protected override void UpdateVideo(string source, string alternateText, QControlState videoState)
        {
            // A new source resets the prepared flag. A blank source is recorded but not given to
            // the player, so it is not processed again.
            if (source != this.videoSource)
            {
                this.videoPrepared = false;
                if (!string.IsNullOrWhiteSpace(source))
                {
                    this.videoPlayer.SetVideoURI(Uri.Parse(source));
                }
				this.videoSource = source;
            }
            // While a new source is still preparing, the requested state is applied later by
            // HandleVideoPrepared.
            if (this.videoPrepared)
            {
                this.UpdateVideoState();
            }
            // The seek bar follows the same controls-enabled flag that allows tap toggling in
            // HandleVideoTouch.
            seeker.Enabled = this.GetControlsEnabled();
        }
    }
}
