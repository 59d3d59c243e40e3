using System;

namespace Cyvator.qdex.Core.State
{
    /// <summary>
    /// Provides unique identification for an anonymous user.
    /// This class contains a field <see cref="AnonymousId"/>
    /// that is never empty.
    /// </summary>
    public class QAnonState : IQAnonState
    {
        /// <summary>
        /// Unique identifier used to prevent
        /// repeated user identification.
        /// </summary>
        public Guid AnonymousId { get; private set; }

        /// <summary>
        /// Default constructor, which assigns a unique value to
        /// <see cref="AnonymousId"/>.
        /// </summary>
        public QAnonState()
        {
            // Guid.NewGuid gives a random version 4 identifier, so it is non-empty for all
            // practical purposes.
            AnonymousId = Guid.NewGuid();
        }
    }
}
