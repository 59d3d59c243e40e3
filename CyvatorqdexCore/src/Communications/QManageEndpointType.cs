namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Used by the library to manage Control Panel endpoints
    /// </summary>
    public enum QManageEndpointType
    {
        /// <summary>
        /// A sentinel meaning no endpoint type has been chosen. It lies outside the range shared
        /// with the Control Panel.
        /// </summary>
        None = -1,

        // The order of hte items below must match exactly with those in the Control Panel.
        Default = 0,
        /// <summary>
        /// The values from Default to Custom are shared with the Control Panel by number, so never
        /// reorder or renumber them.
        /// </summary>
        Testing = 1,
        Staging = 2,
        Production = 3,
        /// <summary>
        /// Custom takes its URL from IQHttpEndpointManager.ChangeToCustom instead of the fixed
        /// table.
        /// </summary>
        Custom = 4
    }
}
