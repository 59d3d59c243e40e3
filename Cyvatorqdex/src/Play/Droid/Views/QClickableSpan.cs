/*
 * Turns a tapped span of rich text into an action chosen by the prefix of its URL: jumping to a
 * bookmark, showing a callout, navigating inside the app, composing mail, dialling, opening Skype,
 * VoiceThread or a podcast link, or showing the address in the in-app web modal. The same URL also
 * picks the span's text colour in UpdateDrawState. The model, URL and entity name are fixed when
 * the span is built. Text for plain-text callouts has to be stored with SetCalloutContent before
 * the span is tapped. The install helpers send the user to the Play Store when an app is missing.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using Android.Content;
using Android.Net;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Common.Classes;
using Cyvator.qdex.Core.Common.Types;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Play.Droid.Activities;
using Android.Content.PM;
using Android.Text;
using Android.Support.V7.App;
using Color = Android.Graphics.Color;
using Uri = Android.Net.Uri;

using IQBindable = Cyvator.qdex.Core.Bindings.IQBindable;
using Cyvator.qdex.Play.Droid.Common;

namespace Cyvator.qdex.Play.Droid.Views
{
    public class QClickableSpan : ClickableSpan
    {
        /// <summary>
        /// Theme colours are converted once, when the class is first used, and are reused for every
        /// span's draw state.
        /// </summary>
        private static readonly Color CrossReferenceColor = QTheme.CrossReferenceColor.ToColor();
        private static readonly Color CalloutColor = QTheme.CalloutColor.ToColor();
        private static readonly Color LinkColor = QTheme.LinkColor.ToColor();
        /// <summary>
        /// The Play Store web address is the fallback used when the market link cannot be chosen.
        /// </summary>
        private const string PLAY_STORE_URL = "https://play.google.com/store/apps/details?id=";
        /// <summary>
        /// The package id is appended to this prefix in InstallApplication to form the store link.
        /// </summary>
        private const string PLAY_STORE_MARKET_URL = "market://details?id=";
        /// <summary>
        /// Passed to IsApplicationInstalled and InstallApplication to check for and fetch the Skype
        /// app.
        /// </summary>
        private const string SKYPE_PACKAGE_ID = "com.skype.raider";
        private const string VOICETHREAD_PACKAGE_ID = "air.VoiceThread";
        private const string URL_CALLOUT_ID = "qcallout";
        private static readonly char[] EmailListSeparators = new char[] { ',', ';', ' ' };

        private IQBindable model;
        private string clickURL;
        private string entityName;
        /// <summary>
        /// Holds plain-text callout content keyed by the full click URL, filled only through
        /// SetCalloutContent.
        /// </summary>
        private Dictionary<string, string> calloutContentDictionary;

        /// <summary>
        /// The URL must not be null, since OnClick and UpdateDrawState call StartsWith on it
        /// without a check.
        /// </summary>
        public QClickableSpan(IQBindable model, string url, string entityName)
        {
            this.model = model;
            this.clickURL = url;
            this.entityName = entityName;
            this.calloutContentDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns null for a null, empty or blank list, so the mail intent gets a null extra
        /// rather than an empty array.
        /// </summary>
        private string[] EmailListToStrings(string list)
        {
            if (string.IsNullOrWhiteSpace(list))
            {
                return null;
            }

            return list.Split(EmailListSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        private bool IsSkypeInstalled()
        {
            return IsApplicationInstalled(SKYPE_PACKAGE_ID);
        }

        /// <summary>
        /// Reports whether the package manager of the current context knows the given package.
        /// </summary>
        private bool IsApplicationInstalled(string package)
        {
            var pm = QAndroidContext.CurrentContext.PackageManager;
            var installed = false;

            try
            {
                // GetPackageInfo throws NameNotFoundException when the package is absent, and that
                // is the only sign of "not installed".
                pm.GetPackageInfo(package, PackageInfoFlags.Activities);
                installed = true;
            }
            catch (PackageManager.NameNotFoundException)
            {
            }

            return installed;
        }

        private void InstallSkype()
        {
            // The fallback address is the Skype page on the Play Store web site.
            InstallApplication(SKYPE_PACKAGE_ID, Uri.Parse("https://play.google.com/store/apps/details?id=com.skype.raider"));
        }

        /// <summary>
        /// Opens the store page for a package, as a market link or as the given web address, in a
        /// new task.
        /// </summary>
        private void InstallApplication(string package, Uri alternativeUri)
        {
            Uri uri;

            // The market link is used only when the package lookup succeeds; otherwise the given
            // web address is opened.
            try
            {
                QAndroidContext.CurrentContext.PackageManager.GetPackageInfo(package, PackageInfoFlags.Activities);
                uri = Uri.Parse(PLAY_STORE_MARKET_URL + package);
            }
            catch (PackageManager.NameNotFoundException)
            {
                uri = alternativeUri;
            }

            var intent = new Intent(Intent.ActionView, uri);
            // NewTask is required because the intent may be started from a context that is not an
            // Activity.
            intent.SetFlags(ActivityFlags.NewTask);
            QAndroidContext.CurrentContext.StartActivity(intent);
        }

        public override void OnClick(View widget)
        {
            try
            {
                // Prefix order matters: "#" bookmarks and "callout:#" are checked before general
                // schemes, and anything unmatched opens in the in-app web modal.
                if (clickURL.StartsWith("#", StringComparison.Ordinal))   // Bookmark URL (redirect)
                {
                    // Dropping the leading "#" leaves the bookmark id, so "#intro" looks up the
                    // model referenced as "intro".
                    var newModel = model.GetReferencedModel(clickURL.Substring(1));
                    QContext.ViewPager.NavigateTo(newModel, entityName);
                }
                else if (clickURL.StartsWith("callout:#", StringComparison.Ordinal))
                {
                    // Only one callout may be open at a time; taps are ignored while one is shown.
                    if (QAndroidContext.CurrentModuleCallout != null)
                        return;
                    // The widget must be a TextView, otherwise the cast throws and the catch below
                    // reports it.
                    var textView = (TextView)widget;
                    // The range is built from the current selection as a start and a length, so a
                    // selection from 10 to 18 gives start 10 and length 8.
                    var calloutTextRange = new QCalloutTextRange(textView.SelectionStart, textView.SelectionEnd - textView.SelectionStart);
                    var targetRect = QAndroidCalloutBase.GetTargetRect(textView, calloutTextRange);
                    // The rectangle's edges become an origin and a size: left 40 and right 140
                    // give a width of 100.
                    var calloutTarget = new QCalloutTarget
                        (
                            targetRect.Left,
                            targetRect.Top,
                            targetRect.Right - targetRect.Left,
                            targetRect.Bottom - targetRect.Top
                        );
                    // 9 is the length of "callout:", so the kept id still starts with "#".
                    var calloutUrl = clickURL.Substring(9);
                    // The factory picks the callout type from the model and the id that starts
                    // with "#".
                    var callout = QCalloutFactory.Create(model, calloutUrl);
                    // Plain-text callouts take text stored under the full URL through
                    // SetCalloutContent; a missing key throws and is reported by the catch below.
                    if (callout.GetType() == typeof(QPlainTextCallout))
                        callout.Configure(textView, calloutTarget, calloutContentDictionary[clickURL], calloutTextRange);
                    else
                        callout.Configure(textView, calloutTarget, calloutUrl, calloutTextRange);
                    callout.Display();
                }
                else if (clickURL.StartsWith("qdex:", StringComparison.Ordinal)) // qdex Redirect URL
                {
                    // The whole URL, "qdex:" prefix included, goes to the view pager for
                    // navigation.
                    QContext.ViewPager.NavigateTo(clickURL, entityName);
                }
                else if (MailTo.IsMailTo(clickURL))
                {
                    // MailTo.Parse breaks the mailto URL into recipients, copy list, subject and
                    // body, which become intent extras.
                    var href = MailTo.Parse(clickURL);
                    var email = new Intent(Intent.ActionSend);
                    // The message/rfc822 type asks Android for apps that handle email messages.
                    email.SetType("message/rfc822");
                    // Recipients may be separated by commas, semicolons or spaces; an empty list
                    // gives a null extra.
                    email.PutExtra(Intent.ExtraEmail, EmailListToStrings(href.To));
                    email.PutExtra(Intent.ExtraCc, EmailListToStrings(href.Cc));
                    email.PutExtra(Intent.ExtraSubject, href.Subject);
                    email.PutExtra(Intent.ExtraText, href.Body);
                    QAndroidContext.CurrentContext.StartActivity(email);
                }
                else if (clickURL.StartsWith("tel:", StringComparison.Ordinal))
                {
                    // ActionDial opens the dialler with the number filled in and does not place
                    // the call.
                    var intent = new Intent(Intent.ActionDial, Uri.Parse(clickURL));
                    QAndroidContext.CurrentContext.StartActivity(intent);
                }
                else if (clickURL.StartsWith("skype:", StringComparison.Ordinal))
                {
                    if (IsSkypeInstalled())
                    {
                        var intent = new Intent(Intent.ActionView, Uri.Parse(clickURL));
                        QAndroidContext.CurrentContext.StartActivity(intent);
                    }
                    else
                    {
                        // Without Skype, the user is asked whether to install it, and only "Yes"
                        // leads to the store.
                        var alert = new AlertDialog.Builder(QAndroidContext.CurrentContext).Create();
                        alert.SetMessage(CoreResources.InstallSkype);
                        alert.SetButton((int)DialogButtonType.Positive, "Yes", delegate
                        {
                            InstallSkype();
                        });
                        alert.SetButton((int)DialogButtonType.Negative, "No", (EventHandler<DialogClickEventArgs>)null);
                        alert.Show();
                    }
                }
                else if (clickURL.StartsWith("voicethread:", StringComparison.Ordinal))
                {
                    // When VoiceThread is present, the user confirms before the URL is opened;
                    // otherwise the user is offered the install.
                    if (IsApplicationInstalled(VOICETHREAD_PACKAGE_ID))
                    {
                        var alert = CreateOpenApplicationAlertDialog("Open VoiceThread", clickURL, clickURL);
                        alert.Show();
                    }
                    else
                    {
                        var alert = CreateInstallApplicationAlertDialog("Install VoiceThread?", VOICETHREAD_PACKAGE_ID);
                        alert.Show();
                    }
                }
                else if (clickURL.ToLower().Contains("podcasts"))
                {
                    var intent = new Intent(Intent.ActionView, Uri.Parse(clickURL));
                    QAndroidContext.CurrentContext.StartActivity(intent);
                }
                else
                {
                    // The in-app web modal gets the WEB modal type and the URL's value as its
                    // descriptor string.
                    var modalIntent = new Intent(QAndroidContext.CurrentContext, typeof(QModalActivity));
                    modalIntent.PutExtra(QModalActivity.INTENT_KEY_INT_MODAL_TYPE, QModalActivity.ModalType.WEB);
                    modalIntent.PutExtra(QModalActivity.INTENT_KEY_STRING_MODAL_DESCRIPTOR, new Url(clickURL).Value);
                    QAndroidContext.CurrentContext.StartActivity(modalIntent);
                }
            }
            catch (Exception ex)
            {
                // Any failure in handling a tap is shown to the user, not thrown into the click
                // handler.
                QException.Alert(ex, false);
            }
        }

        /// <summary>
        /// Called by Android whenever the span is drawn, so the colour follows the URL on each
        /// redraw.
        /// </summary>
        public override void UpdateDrawState(Android.Text.TextPaint ds)
        {
            // The base call keeps the standard link styling, and the colour set next replaces the
            // base link colour.
            base.UpdateDrawState(ds);
            // The colour uses the same prefix rules as OnClick, so a link looks like what it does.
            if (clickURL.StartsWith("#", StringComparison.Ordinal))   // Bookmark URL (redirect)
                ds.Color = CrossReferenceColor;
            else if (clickURL.StartsWith("callout:#", StringComparison.Ordinal))
                ds.Color = CalloutColor;
            else
                ds.Color = LinkColor;
        }

        /// <summary>
        /// Store content under the exact URL of a "callout:#" span, because OnClick looks it up
        /// with that full string.
        /// </summary>
        public void SetCalloutContent(string key, string value)
        {
            // Dictionary.Add throws if the same key is added twice.
            calloutContentDictionary.Add(key, value);
        }

        /// <summary>
        /// Builds an unshown dialog whose "Yes" button opens the store page for the package and
        /// whose "No" button only closes it.
        /// </summary>
        private AlertDialog CreateInstallApplicationAlertDialog(string title, string packageId)
        {
            var alert = new AlertDialog.Builder(QAndroidContext.CurrentContext).Create();
            alert.SetTitle(title);
            alert.SetButton((int)DialogButtonType.Positive, "Yes", delegate
            {
                // The Play Store web page for the package is the address used when the market link
                // is not chosen.
                InstallApplication(packageId, Uri.Parse(PLAY_STORE_URL + packageId));
            });
            alert.SetButton((int)DialogButtonType.Negative, "No", (EventHandler<DialogClickEventArgs>)null);
            return alert;
        }

        /// <summary>
        /// Builds an unshown dialog whose "Yes" button opens the given URL with a view intent.
        /// </summary>
        private AlertDialog CreateOpenApplicationAlertDialog(string title, string message, string url)
        {
            var alert = new AlertDialog.Builder(QAndroidContext.CurrentContext).Create();
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetButton((int)DialogButtonType.Positive, "Yes", delegate
            {
                var intent = new Intent(Intent.ActionView, Uri.Parse(url));
                QAndroidContext.CurrentContext.StartActivity(intent);
            });
            alert.SetButton((int)DialogButtonType.Negative, "No", (EventHandler<DialogClickEventArgs>)null);
            return alert;
        }
    }
}
