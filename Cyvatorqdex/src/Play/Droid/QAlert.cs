/*
 * Shows alerts, OK/Cancel prompts, toasts, vibration and beeps on Android for the QAlertBase API.
 * Every public action posts its work to the current activity's UI thread, so it can be called from
 * any thread and returns before anything appears. Dialog buttons report back through the base
 * class's HandleDismissed and HandleCancelled. Beeps share one static ToneGenerator across all
 * instances, which is released and replaced on each beep.
 */
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;

using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// Native Alert
	/// </summary>
	public class QAlert : QAlertBase
	{
		//Keep a tone generator around ...
		private static ToneGenerator toneGenerator;

		//Constructor
		public QAlert(string message) : base(message) {}
		public QAlert(string title, string message) : base(title, message) {}

		//QUnity Requirement
		[Unity.InjectionConstructor]
		public QAlert() { }

		//Show the alert
		public override void Show()
		{
			QAndroidContext.CurrentContext.RunOnUiThread(() =>
			{
				Android.App.AlertDialog.Builder builder;
				// On Lollipop and later the dialog uses the AppCompat light alert theme; older
				// versions use the context's default theme.
				if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
				{
					builder = new AlertDialog.Builder(QAndroidContext.CurrentContext, Resource.Style.Theme_AppCompat_Light_Dialog_Alert);
				}
				else
				{
					builder = new AlertDialog.Builder(QAndroidContext.CurrentContext);
				}

				// Back presses and outside taps do not close the dialog; the button, which is
				// wired to HandleDismissed, does.
				builder.SetCancelable(false);
				builder.SetTitle(this.Title);
				builder.SetMessage(this.Message);
				builder.SetNeutralButton(this.OKButtonTitle, HandleDismissed);
				builder.Show();
			});
		}

		public override Task ShowAsync()
		{
			this.Show();
			// Completes at once, before the dialog is shown or dismissed, because Show only queues
			// work on the UI thread.
			return Task.CompletedTask;
		}

		//Get status from user
		public override void ShowOKCancel()
		{
			QAndroidContext.CurrentContext.RunOnUiThread(() =>
			{
				Android.App.AlertDialog.Builder builder;
				if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
				{
					builder = new AlertDialog.Builder(QAndroidContext.CurrentContext, Resource.Style.Theme_AppCompat_Light_Dialog_Alert);
				}
				else
				{
					builder = new AlertDialog.Builder(QAndroidContext.CurrentContext);
				}


				builder.SetCancelable(false);
				builder.SetTitle(this.Title);
				builder.SetMessage(this.Message);
				builder.SetPositiveButton(this.OKButtonTitle, HandleDismissed);
				builder.SetNegativeButton(this.CancelButtonTitle, HandleCancelled);

				if (this.OKButtonIsDestructive == true)
				{
					// The dialog is shown first because GetButton returns the positive button only
					// after Show, and only then can a destructive OK button be colored red.
					var dialog = builder.Show();
					var ok = dialog.GetButton((int)DialogButtonType.Positive);

					ok.SetTextColor(Android.Graphics.Color.Red);
				}
				else
				{
					builder.Show();
				}
			});
		}

		//Show a local notification
		public override void ShowNotification()
		{
			QAndroidContext.CurrentContext.RunOnUiThread(() =>
			{
				Toast.MakeText(QAndroidContext.CurrentContext, this.Message, ToastLength.Long).Show();
			});
		}

		//Vibrate
		public override void Vibrate(long durationMs=500)
		{
			QAndroidContext.CurrentContext.RunOnUiThread(() =>
			{
				var vibrated = false;

				//Kick out a vibrate if we can
				if (QContext.Device.SupportsVibrate)
				{
					var vibe = (Android.OS.Vibrator)QAndroidContext.CurrentContext.GetSystemService(Context.VibratorService);
					if (vibe != null)
					{
						vibe.Vibrate(durationMs);
						vibrated = true;
					}
				}

				//We didn't vibe, beep, which will revert to vibrate on some devices
				if (!vibrated)
				{
					// Reached when the device reports no vibration support or the vibrator service
					// is null.
					DoBeep();
				}
			});
		}

		//Beep
		public override void Beep()
		{
			QAndroidContext.CurrentContext.RunOnUiThread(() =>
			{
				DoBeep();
			});
		}

		//Beep worker
		private void DoBeep()
		{
			if (toneGenerator != null)
			{
				// Stops and releases the previous generator before replacing it, which cuts off an
				// earlier beep that is still playing.
				toneGenerator.StopTone(); 
				toneGenerator.Release();
			}

			// Volume 100 is the top of ToneGenerator's 0–100 range.
			toneGenerator = new ToneGenerator(Android.Media.Stream.Notification, 100); 
			toneGenerator.StartTone(Tone.PropBeep);
		}

	}

}
