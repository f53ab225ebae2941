namespace zenririx.SPNotifications.Common
{
    /// <summary>
    /// Telemetry property names that say where an error happened.
    /// </summary>
    public static class ErrorName
    {
        /// <summary>
        /// The area of work that failed, e.g. sending a notification.
        /// </summary>
        public const string Area = "Area";
    }
}
