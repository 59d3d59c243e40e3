using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Numerics
{
    /// <summary>
    /// Static helpers callable from scripts for theme colours, timing, ids, device features and
    /// navigation.
    /// </summary>
    public static class application
    {
        /// <summary>
        /// One shared stopwatch, so tic and toc are global to all scripts and not reentrant.
        /// </summary>
        private static Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Get the application's primary color.
        /// </summary>
        public static QColor primaryColor
        {
            get
            {
                return QTheme.PrimaryColor;
            }
        }

        /// <summary>
        /// Get the application's secondary color.
        /// </summary>
        public static QColor secondaryColor
        {
            get
            {
                return QTheme.SecondaryColor;
            }
        }

        /// <summary>
        /// Get the application's tertiary color.
        /// </summary>
        public static QColor tertiaryColor
        {
            get
            {
                return QTheme.TertiaryColor;
            }
        }

        /// <summary>
        /// Get the application's quaternary color.
        /// </summary>
        public static QColor quarternaryColor
        {
            get
            {
                return QTheme.QuarternaryColor;
            }
        }

        /// <summary>
        /// Get the application's quinternary color.
        /// </summary>
        public static QColor quintaryColor
        {
            get
            {
                return QTheme.QuintaryColor;
            }
        }

        /// <summary>
        /// Get the application's accent color.
        /// </summary>
        public static QColor accentColor
        {
            get
            {
                return QTheme.AccentColor;
            }
        }

        #region Time Functions

        /// <summary>
        /// Restarts the timer that is read by <see cref="toc"/>.
        /// </summary>
        public static void tic()
        {
            stopwatch.Restart();
        }

        /// <summary>
        /// Returns the elapsed time in seconds since the last <see cref="tic"/> call.
        /// </summary>
        public static double toc()
        {
            // Stopping freezes the elapsed time, so repeated toc calls without tic return the same
            // value.
            stopwatch.Stop();
            return stopwatch.Elapsed.TotalSeconds;
        }

        #endregion

        /// <summary>
        /// Create a globally unique identifier (guid).
        /// </summary>
        /// <returns>Globally unique identifier.</returns>
        public static string guid()
        {
            // Each call returns a new id in the default hyphenated string form.
            return Guid.NewGuid().ToString();
        }

        #region Device-support

        /// <summary>
        /// Vibrate the device for the given duration.
        /// <param name="durationMs">Duration of vibration 
        /// in milliseconds. The argument default to 500 ms.</param>
        /// <remarks>
        /// If the device does not support vibration, a message
        /// is displayed to log this information. The analysis will
        /// continue to run.
        /// </remarks>
        /// </summary>
        public static void vibrate(long durationMs = 500)
        {
            // Duration is passed through unchecked; the default is 500 ms.
            QAlertService.Vibrate(durationMs);
        }

        /// <summary>
        /// Beep the device.
        /// </summary>
        /// <remarks>
        /// If the device does not support beeping, a message
        /// is displayed to log this information. The analysis will
        /// continue to run.
        /// </remarks>
        public static void beep()
        {
            QAlertService.Beep();
        }

        /// <summary>
        /// Create an email.
        /// </summary>
        /// <remarks>
        /// If the device does not support email, a message
        /// is displayed to log this information. The analysis will
        /// continue to run.
        /// </remarks>
        public static QEmail createEmail()
        {
            return QContext.ShareService.CreateEmail();
        }

        /// <summary>
        /// Create an email.
        /// </summary>
        /// <param name="subject">Email subject.</param>
        /// <param name="body">Email body text.</param>
        /// <param name="isHtml">Flag to indicate whether the text
        /// in the body is HTML formatted or not.</param>
        /// <param name="to">Recipient list.</param>
        /// <param name="cc">Carbon copy recipient list.</param>
        /// <param name="bcc">Blind carbon copy recipient list.</param>
        /// <remarks>
        /// If the device does not support email, a message
        /// is displayed to log this information. The analysis will
        /// continue to run.
        /// </remarks>
        public static QEmail createEmail(string subject, string body, bool isHtml,
            string to = null, string cc = null, string bcc = null)
        {
            // Each single address becomes a one-element list; a null address leaves its list
            // empty, never null.
            List<string> toList = new List<string>();
            List<string> ccList = new List<string>();
            List<string> bccList = new List<string>();
            if(to != null)
            {
                toList.Add(to);
            }
            if (cc != null)
            {
                ccList.Add(cc);
            }
            if (bcc != null)
            {
                bccList.Add(bcc);
            }
            // Empty lists are passed rather than null, so the service always receives three lists.
            return QContext.ShareService.CreateEmail(subject, body, isHtml, toList, ccList, bccList);
        }

        /// <summary>
        /// Create an email.
        /// </summary>
        /// <param name="subject">Email subject.</param>
        /// <param name="body">Email body text.</param>
        /// <param name="isHtml">Flag to indicate whether the text
        /// in the body is HTML formatted or not.</param>
        /// <param name="toRecipients">Recipient list.</param>
        /// <param name="ccRecipients">Carbon copy recipient list.</param>
        /// <param name="bccRecipients">Blind carbon copy recipient list.</param>
        /// <remarks>
        /// If the device does not support email, a message
        /// is displayed to log this information. The analysis will
        /// continue to run.
        /// </remarks>
        public static QEmail createEmail(string subject, string body, bool isHtml,
            IQTabularData toRecipients = null, IQTabularData ccRecipients = null, IQTabularData bccRecipients = null)
        {
            List<string> toList = CreateRecipientList(toRecipients);
            List<string> ccList = CreateRecipientList(ccRecipients);
            List<string> bccList = CreateRecipientList(bccRecipients);
            return QContext.ShareService.CreateEmail(subject, body, isHtml, toList, ccList, bccList);
        }

        /// <summary>
        /// Turns table values into addresses; keys are ignored and any value that is not a string
        /// throws.
        /// </summary>
        private static List<string> CreateRecipientList(IQTabularData recipients)
        {
            List<string> recipientList = new List<string>();
            // A null table yields an empty list, so the null defaults of the table overload are
            // usable as-is.
            if (recipients == null)
            {
                return recipientList;
            }
            foreach (KeyValuePair<object, object> kvp in recipients)
            {
                if (kvp.Value is string)
                {
                    recipientList.Add((string)kvp.Value);
                }
                else
                {
                    throw new ArgumentException(CoreResources.InvalidEmailRecipient);
                }
            }
            return recipientList;
        }

        public static IQDevice device
        {
            get
            {
                return QContext.Device;
            }
        }

        #endregion

        /// <summary>
        /// Navigate to model
        /// </summary>
        /// <param name="model">A model to navigate to</param>
        public static void navigateTo(IQBindable model)
        {
            // Navigation is tagged with "Application" as its source.
            QContext.ViewPager.NavigateTo(model, "Application");
        }

        /// <summary>
        /// Navigate to Url
        /// </summary>
        /// <param name="url">The URL to navigate to</param>
        public static void navigateTo(string url)
        {
            QContext.ViewPager.NavigateTo(url, "Application");
        }
    }
}
