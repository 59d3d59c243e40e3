/*
 * Runs an action on the UI thread of the current Android context, and drops it silently when no
 * context is set.
 */
using Android.App;
using Android.OS;
using Cyvator.qdex.Core.Threading;
using System;

namespace Cyvator.qdex.Play.Droid.Threading
{
  public class QUIThreadExecutor : IQUIThreadExecutor
  {
    public QUIThreadExecutor()
    {

    }

    public void RunOnUIThread(Action eventAction)
    {
      if (QAndroidContext.CurrentContext != null)
      {
        QAndroidContext.CurrentContext.RunOnUiThread(eventAction);
      }
    }
  }
}
