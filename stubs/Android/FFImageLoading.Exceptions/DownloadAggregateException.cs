// Stands in for FFImageLoading.Exceptions.DownloadAggregateException of the FFImageLoading package: the
// failures of every try of an image download.
using System;
using System.Collections.Generic;

namespace FFImageLoading.Exceptions
{
    public class DownloadAggregateException : AggregateException
    {
        public DownloadAggregateException(IEnumerable<Exception> innerExceptions)
            : base(innerExceptions)
        {
        }
    }
}
