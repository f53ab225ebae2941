/*
 * Reports a metadata inheritance configuration as available while any of its columns still exists
 * in SharePoint.
 */
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

internal sealed class MetadataInheritanceWatcher : ClientContextHolderBase<MetadataInheritance>
{
    public MetadataInheritanceWatcher(MetadataInheritance configuration) : base(configuration)
    {
    }

    public override bool IsAvailable()
    {
        // The checks short-circuit left to right, so later lookups run only when earlier fields
        // are missing. The lookup column counts only when it is named.
        return Context.FieldExists(Configuration.TargetListUrl, Configuration.TargetColumnName)
            || Context.FieldExists(Configuration.SourceListUrl, Configuration.SourceColumnName)
            || (!string.IsNullOrEmpty(Configuration.TargetLookupColumnName) && Context.FieldExists(Configuration.TargetListUrl, Configuration.TargetLookupColumnName));
    }
}
