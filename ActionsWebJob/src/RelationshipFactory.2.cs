/*
 * Picks the item resolver that links source and target items according to how the two lists
 * relate.
 */
using zenririx.Common.ServiceData.Calculations;
using System;

internal sealed class RelationshipFactory
{
    public static IListItemResolver CreateRelationship(RelationshipMode mode,
        string sourceListGuid,
        string targetListGuid,
        string targetColumnInternalName)
    {
        // Each mode uses different inputs: same-list lookups need only the source list, related
        // lists need the target list and column, and lookup-to-target needs both list ids;
        // targetColumnInternalName is used by just one mode.
        IListItemResolver relationship = null;
        switch (mode)
        {
            case RelationshipMode.ItemsSameList:
                relationship = new LookupFieldAccessor(sourceListGuid);
                break;
            case RelationshipMode.ItemsRelatedList:
                relationship = new ListItemIdResolver(targetListGuid, targetColumnInternalName);
                break;
            case RelationshipMode.ItemsLookupToTarget:
                relationship = new LookupItemsSynchronizer(sourceListGuid, targetListGuid);
                break;
            default:
                // Any mode without a case throws NotSupportedException instead of returning null.
                throw new NotSupportedException();
        }
        return relationship;
    }
}
