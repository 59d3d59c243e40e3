/*
 * Event data for data series events; it carries no values of its own.
 */
using System;

namespace Cyvator.qdex.Core
{
    public class QDataSeriesEventArgs : EventArgs
    {
        public QDataSeriesEventArgs()
        {
        }
    }
}
