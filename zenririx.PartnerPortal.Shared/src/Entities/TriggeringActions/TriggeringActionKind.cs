namespace zenririx.PartnerPortal.Shared.Entities.TriggeringActions
{
    /// <summary>
    /// The two kinds of triggering actions whose versions are kept in separate folders.
    /// </summary>
    public enum TriggeringActionKind
    {
        Triggered,
        Scheduled
    }
}
