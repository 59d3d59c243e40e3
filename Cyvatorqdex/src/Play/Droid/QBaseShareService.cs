using System.Collections.Generic;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Services;

namespace Cyvator.qdex.Play.Droid
{
    /// <summary>
    /// Base of the platform share service: each platform builds its e-mails and hands them to its
    /// own mail composer.
    /// </summary>
    public abstract class QBaseShareService : IQShareService
    {
        public abstract QEmail CreateEmail();

        public abstract QEmail CreateEmail(string subject, string body, bool isHtml, List<string> to = null, List<string> cc = null, List<string> bcc = null);

        public abstract void SendEmail(QEmail info);
    }
}
