/*
 * Keeps a flag saying whether the repository host name currently resolves to any address. The
 * static constructor checks once at startup, and afterwards a recurring 10-second timer and every
 * network availability change run the check again. A lock-guarded flag makes an overlapping check
 * return at once instead of running twice. Each check waits at most 3 seconds for DNS.
 */
using System;
using System.Net;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Timing;
using Unity;

namespace Cyvator.qdex.Core {
  public static class QDnsResolver {
    private static readonly object resolvingDnsLock;
    private static bool resolvingRepoDnsInProgress;
    private static IQTimer dnsResolverTimer;

    public static bool CanResolveRepoDns { get; private set; }

    static QDnsResolver() {
      resolvingDnsLock = new object();

      // The timer is resolved from the container, so IQTimer has to be registered, as
      // QSharedContext.Initialize does, before this class is first used.
      dnsResolverTimer = QContext.Container.Resolve<IQTimer>();
      dnsResolverTimer.MillisecondsDueTime = 10000;
      dnsResolverTimer.Recurring = true;
      dnsResolverTimer.OnTimerExpired += DnsResolverTimer_OnTimerExpired;
      dnsResolverTimer.Start();

      NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

      resolvingRepoDnsInProgress = false;

      ResolveRepoHostname();
    }

    private static void ResolveRepoHostname() {
      lock (resolvingDnsLock) {
        if (resolvingRepoDnsInProgress) {
          return;
        } else {
          resolvingRepoDnsInProgress = true;
        }
      }

      var repoServerIPAddress = new IPAddress[0];
      try {
        var result = Dns.BeginGetHostAddresses(new Uri(QHttpEndpoints.RepoUrl).Host, null, null);
        // WaitOne blocks the calling thread, so a timer tick or network event handler can be held
        // for up to 3 seconds.
        var success = result.AsyncWaitHandle.WaitOne(3000, true);
        if (!success) {
          // A lookup that does not finish in time counts as unresolvable.
          CanResolveRepoDns = false;
          resolvingRepoDnsInProgress = false;
          return;
        }

        repoServerIPAddress = Dns.EndGetHostAddresses(result);
      } catch (SocketException) {
        // catch the exception, we're just figuring out if this works
      }
      
      if (repoServerIPAddress.Any()) {
        CanResolveRepoDns = true;
      } else {
        CanResolveRepoDns = false;
      }
      resolvingRepoDnsInProgress = false;
    }

    private static void DnsResolverTimer_OnTimerExpired() {
      ResolveRepoHostname();
    }

    private static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) {
      // The timer is paused while the check runs and started again afterwards.
      dnsResolverTimer.Stop();
      ResolveRepoHostname();
      dnsResolverTimer.Start();
    }
  }
}
