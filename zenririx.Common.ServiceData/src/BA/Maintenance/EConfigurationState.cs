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
        // Other names the code uses: None is the plain active state. (Disabling follows
        // Initalizing, as before.)
        None = Active,
        Initializing = Initalizing,
        /// <summary>
        /// Executor is disabling
        /// </summary>
        Disabling
    }
}
