/*
 * Email sharing: build a QEmail, blank or with subject, body, HTML flag and optional recipient
 * lists, then send it.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Services
{

  public interface IQShareService
  {

    QEmail CreateEmail( );

    QEmail CreateEmail( 
      string subject, 
      string body, 
      bool isHtml, 
      List<string> toRecipients = null, 
      List<string> ccRecipients = null, 
      List<string> bccRecipients = null );

    void SendEmail( QEmail info );

  }

}
