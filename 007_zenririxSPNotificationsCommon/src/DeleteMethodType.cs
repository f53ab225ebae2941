namespace zenririx.SPNotifications.Common
{
    /// <summary>
    /// Ways a notification service can remove items from a site.
    /// </summary>
    public enum DeleteMethodType
    {
        PermanentDelete,
        SoftDelete,
        Disable,

        // The names 008's and 003's message providers switch on, each group in the order above: the API's
        // user delete, the uninstall that keeps the rows (to be restored), the disabling that 004's
        // DisableConfigurationActionRegistrator and the API's configuration managers ask for.
        Rollback = PermanentDelete,
        NonFinalizableCheckin = SoftDelete,
        NonFinalizableRollback = Disable,
        Delete = PermanentDelete,
        DeleteAndUninstall = SoftDelete,
        DeleteAndUninstallForceCenter = Disable
    }
}
