namespace zenririx.SPNotifications.Common
{
    /// <summary>
    /// Ways a notification service can remove items from a site.
    /// </summary>
    public enum DeleteMethodType
    {
        PermanentDelete,
        SoftDelete,
        Disable
    }
}
