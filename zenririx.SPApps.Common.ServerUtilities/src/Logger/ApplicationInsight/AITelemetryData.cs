namespace zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight
{
    /// <summary>
    /// Names of the telemetry properties the components report.
    /// </summary>
    public static class AITelemetryData
    {
        public const string ACTIVITY = "Activity";
        public const string ERROR_MESSAGE = "ErrorMessage";
        public const string APP_CATALOG = "AppCatalog";
        public const string TITLE = "Title";
        public const string PACKAGE_VERSION = "PackageVersion";
    }
}
