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
        DeleteAndUninstallForceCenter = Disable,

        // 010's clean-up jobs: an expression whose fields are gone is deleted (Full); an expression whose
        // action is stuck, a configuration failing for good and an HTTP trigger whose list is gone are
        // disabled, their owner mailed (SpecificBySource, Update, Single).
        Full = PermanentDelete,
        SpecificBySource = Disable,
        Update = Disable,
        Single = Disable,

        // The API's deletes of a triggered action (by its user) and of a scheduled action (its timer job removed).
        User = PermanentDelete,
        InTimerJob = PermanentDelete
    }
}
