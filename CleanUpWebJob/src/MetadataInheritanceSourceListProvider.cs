/*
 * For MetadataInheritance configurations tagged with action type code 420, gives the base session
 * class the configuration's SourceListId as the list to work on.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using System;

[ActionTypes(new ActionType[] { (ActionType)420 })]
internal sealed class MetadataInheritanceSourceListProvider : SharePointSessionBase<MetadataInheritance>
{
    public MetadataInheritanceSourceListProvider(MetadataInheritance configuration) : base(configuration)
    {
    }

    protected override Guid GetListId(MetadataInheritance meta)
    {
        return meta.SourceListId;
    }
}
