/*
 * Builds and launches an email share on Android through a lazily created singleton whose
 * constructor is private. SendEmail copies recipients, subject and body into an ActionSendMultiple
 * intent, turning an HTML body into styled text first. It attaches files as content URIs through
 * AddFileAttachments, queues a Share analytics event for the current document, and then opens the
 * system chooser. Attachment paths are resolved by the file manager taken from the container
 * before they are checked on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Text;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Services;
using Unity;

namespace Cyvator.qdex.Play.Droid
{
    public class QShareService : QBaseShareService
    {
        /// <summary>
        /// Lazy creates the single instance on the first read of Instance, and because the
        /// constructor is private this is the only way to get one.
        /// </summary>
        private static readonly Lazy<QShareService> instance = new Lazy<QShareService>(() => new QShareService());
        public static QShareService Instance
        {
            get
            {
                return instance.Value;
            }
        }

        #region Constructors/Destructor

        private QShareService()
        {
        }

        #endregion //Constructors/Destructor

        public override QEmail CreateEmail()
        {
            return new QEmail();
        }
        public override QEmail CreateEmail(string subject, string body, bool isHtml, List<string> to = null, List<string> cc = null, List<string> bcc = null)
        {
            return new QEmail(subject, body, isHtml, to, cc, bcc);
        }
        public override void SendEmail(QEmail info)
        {
            var intent = new Intent(Intent.ActionSendMultiple);
            // Lets the app that receives the intent read the content URIs placed in EXTRA_STREAM
            // by AddFileAttachments.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetType("application/octet-stream");
            intent.PutExtra(Intent.ExtraEmail, info.To.ToArray());
            intent.PutExtra(Intent.ExtraCc, info.CC.ToArray());
            intent.PutExtra(Intent.ExtraBcc, info.BCC.ToArray());
            intent.PutExtra(Intent.ExtraSubject, info.Subject);
            if (info.IsHtml)
            {
                // The Html.FromHtml overload that takes flags exists only from API 24 (N), so
                // older devices fall back to the single-argument form.
                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.N)
                {
                    intent.PutExtra(Intent.ExtraText, Html.FromHtml(info.Body, FromHtmlOptions.ModeLegacy));
                }
                else
                {
                    intent.PutExtra(Intent.ExtraText, Html.FromHtml(info.Body));
                }
            }
            else
            {
                intent.PutExtra(Intent.ExtraText, info.Body);
            }
            // EXTRA_STREAM is set only when there are attachments, but the action stays
            // ActionSendMultiple either way.
            if (info.Attachments.Count > 0)
            {
                intent = AddFileAttachments(intent, info.Attachments);
            }
            QContext.Container.Resolve<IQAnalyticsManager>().Enqueue(new QClientAnalyticsEvent
            {
                ModuleId = QContext.CurrentDocument?.LearningModuleId,
                ViewName = Cyvator.qdex.Play.Droid.Activities.QDocumentReadingActivity.GetViewName(),
                Action = QAnalyticsEventAction.Share.ToString()
            });
            QAndroidContext.CurrentContext.StartActivityForResult(Intent.CreateChooser(intent, CoreResources.EmailIntentTitle), 0);
        }

        /// <summary>
        /// Each path is made absolute, and only paths that exist and are not directories become
        /// content URIs, so missing entries are dropped silently and the list put on the intent can
        /// be empty.
        /// </summary>
        private Intent AddFileAttachments(Intent intent, List<string> attachmentFilePaths)
        {
            var list = new List<IParcelable>();
			var fileMgr = QContext.Container.Resolve<IQFileManager>();
			foreach (var filePath in attachmentFilePaths)
            {
				var fullPath = fileMgr.GetFullPath(filePath, isRoot: out _);
                if (File.Exists(fullPath) && !File.GetAttributes(fullPath).HasFlag(FileAttributes.Directory))
                {
                    var file = new Java.IO.File(fullPath);

                    file.SetReadable(true);

                    // The package name is the FileProvider authority, and GetUriForFile resolves
                    // only for a provider registered under that authority whose paths cover the
                    // file.
                    var uri = FileProvider.GetUriForFile(QAndroidContext.CurrentContext, Application.Context.PackageName, file);
                    list.Add(uri);
                }
            }
            intent.PutParcelableArrayListExtra(Intent.ExtraStream, list);
            return intent;
        }
	}
}
