namespace zenririx.SPNotifications.Common
{
    /// <summary>
    /// appSettings keys of the notifications programs.
    /// </summary>
    public static class SPNotificationsConfigurationKeys
    {
        /// <summary>
        /// The URL SharePoint posts list webhook notifications to (the API's webhook handler).
        /// </summary>
        public const string NotificationWebHookHandlerUrlConfigKey = "NotificationWebHookHandlerUrl";
    }
}
