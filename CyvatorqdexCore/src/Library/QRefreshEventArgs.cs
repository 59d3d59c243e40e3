/*
 * Event data naming what triggered a library refresh, with an extension that maps each trigger to
 * a description string. The parameterless constructor leaves RefreshType at the enum's default
 * value.
 */
using System;

namespace Cyvator.qdex.Core.Library
{
    public class QRefreshEventArgs : EventArgs
    {
        private QRefreshType refreshType;

        public QRefreshType RefreshType
        {
            get { return this.refreshType; }
        }

        public QRefreshEventArgs()
        {
        }

        public QRefreshEventArgs(QRefreshType refreshType)
        {
            this.refreshType = refreshType;
        }
    }

    public static class QRefreshTypeExtensions
    {
        /// <summary>
        /// AutomaticRefresh maps to an empty string. Any value without a case, such as an undefined
        /// cast, throws ArgumentException.
        /// </summary>
        public static string GetDescription(this QRefreshType type)
        {
            switch (type)
            {
                case QRefreshType.AutomaticRefresh:
                    return string.Empty;
                case QRefreshType.PullToRefresh:
                    return "Application";
                case QRefreshType.RefreshButton:
                    return "RefreshButton";
                default:
                    throw new ArgumentException("Unsupported " + type.ToString() + " type");
            }
        }
    }
}
