namespace zenririx.SPNotifications.DataAccess
{
    /// <summary>
    /// Names the data access layer shares with its callers. Written from its caller (010's Functions, which
    /// takes the database application lock of the clean-up job under this resource name).
    /// </summary>
    public static class DataAccessConstants
    {
        public const string CleanUpWebJobAppName = "CleanUpWebJob";
    }
}
