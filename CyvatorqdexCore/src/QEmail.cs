/*
 * Collects recipients, subject, body and attachment strings for one email, then passes the whole
 * object to QContext.ShareService to send.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    public class QEmail
    {
        public List<string> To {get; protected set;}
        public List<string> CC { get; protected set; }
        public List<string> BCC { get; protected set; }

        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsHtml { get; set; }
        public List<string> Attachments { get; set; }

        #region Constructor

        public QEmail()
        {
            To = new List<string>();
            CC = new List<string>();
            BCC = new List<string>();

            Attachments = new List<string>();
        }

        public QEmail(string subject, string body, bool isHtml,
            List<string> to = null, List<string> cc = null, List<string> bcc = null)
        {
            Subject = subject;
            Body = body;
            IsHtml = isHtml;

            // Lists passed in are stored by reference, so the caller's later changes appear here.
            // A null list becomes a new empty one.
            To = to != null ? to : new List<string>();
            CC = cc != null ? cc : new List<string>();
            BCC = bcc != null ? bcc : new List<string>();

            Attachments = new List<string>();
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// The first read of QContext.ShareService resolves the service from the shared Unity
        /// container, unless its setter has supplied an instance first.
        /// </summary>
        public void Send()
        {
            QContext.ShareService.SendEmail(this);
        }

        #endregion
    }
}
