namespace zenririx.Common.ServiceData.BA.Maintenance
{
    /// <summary>
    /// Configuration State
    /// </summary>
    public enum EConfigurationState
    {
        /// <summary>
        /// Executor is enabled (calculation events are handled)
        /// </summary>
        Active,
        /// <summary>
        /// Executor is disabled (calculation events are not handled)
        /// </summary>
        Disabled,
        /// <summary>
        /// Executor is initializing
        /// </summary>
        Initalizing,
        /// <summary>
        /// Executor is disabling
        /// </summary>
        Disabling
    }
}
