// Stand-in for the WatsonWebserver NuGet package: see Server.cs.

using System.Net;

namespace WatsonWebserver
{
    /// <summary>
    /// Whether requests are served unless refused, or refused unless permitted.
    /// </summary>
    public enum AccessControlMode
    {
        DefaultPermit,
        DefaultDeny
    }

    /// <summary>
    /// Decides which clients the server answers. No client is listed here, so DefaultPermit
    /// serves every client and DefaultDeny refuses every one.
    /// </summary>
    public class AccessControlManager
    {
        #region Constructors

        internal AccessControlManager()
        {
            Mode = AccessControlMode.DefaultPermit;
        }

        #endregion

        #region Properties

        public AccessControlMode Mode { get; set; }

        #endregion

        #region Internal methods

        internal bool Permits(IPEndPoint client)
        {
            return Mode == AccessControlMode.DefaultPermit;
        }

        #endregion
    }
}
