namespace Cyvator.qdex.Core.Analytics
{
    /// <summary>
    /// Provides the values that can be passed as the "Screen" property when sending analytics events.
    /// </summary>
    public enum QAnalyticsEventView
    {
        // The order of these items must match exactly with those in the Control Panel.
        Library = 0,
        /// <summary>
        /// The numeric values are part of the contract with the Control Panel, so a renumbering or
        /// reordering changes which screen is reported.
        /// </summary>
        Module = 1,
        /// <summary>
        /// Add new screens only after the last value, so the values already in use keep their
        /// meaning.
        /// </summary>
        Groups = 2,
    }
}
