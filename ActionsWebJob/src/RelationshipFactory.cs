using System;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;

/// <summary>
/// Factory class thats used to provide specific implementation of <see cref="FieldReaderBase"/> class depends on the relationship mode.
/// </summary>
internal sealed class RelationshipFactory
{
    public RelationshipFactory()
    {
    }

    /// <summary>
    /// Get specific implementation of <see cref="FieldReaderBase"/> depends on the relationship mode
    /// </summary>
    /// <param name="mode"></param>
    /// <param name="fieldName"></param>
    /// <param name="listUrl"></param>
    /// <param name="targetListInternalName"></param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException"></exception>
    public static IListItemResolver CreateRelationship(RelationshipMode mode, string fieldName, string listUrl, string targetListInternalName)
    {
        IListItemResolver relationshipValueProvider = null;

        switch (mode)
        {
            case RelationshipMode.SPLookup:
                relationshipValueProvider = new LookupIdFieldReader(fieldName);
                break;
            case RelationshipMode.ListReceivingField:
                relationshipValueProvider = new ListItemIdResolver(listUrl, targetListInternalName);
                break;
            case RelationshipMode.RelatedList:
                relationshipValueProvider = new LookupFieldResolver(fieldName, listUrl);
                break;
            default:
                throw new NotSupportedException();
            
        }

        return relationshipValueProvider;
    }
}
