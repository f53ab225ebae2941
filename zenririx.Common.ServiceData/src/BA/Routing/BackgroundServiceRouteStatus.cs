/*
 * Four string constants for route statuses, each value spelled the same as its field name.
 */
namespace zenririx.Common.ServiceData.BA.Routing
{
    public static class BackgroundServiceRouteStatus
    {
        public const string Provisioning = "Provisioning";

        public const string Active = "Active";

        public const string Migrating = "Migrating";

        public const string Retired = "Retired";
    }
}
