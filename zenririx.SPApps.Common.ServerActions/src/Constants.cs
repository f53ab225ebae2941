namespace zenririx.SPApps.Common.ServerActions
{
    /// <summary>
    /// Field type names and value parts the list item actions compare against.
    /// </summary>
    public static partial class Constants
    {
        /// <summary>TypeAsString of a date and time field.</summary>
        public const string DATETIME_TYPE = "DateTime";

        /// <summary>The colon a date value's time zone suffix is found by (its last one).</summary>
        public const string TIMEZONE_COLON = ":";
    }
}
