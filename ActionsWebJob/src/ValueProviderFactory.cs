/*
 * Chooses how a change-log column's values are read: lookup-style columns get a loader, all others
 * a plain provider.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed class ValueProviderFactory
{
    public IChangeColumnResolver CreateValueProvider(ValueProviderConfiguration configuration, ChangeLogColumn column)
    {
        // Matches the lookup field type name and two further names from StringLookupCache with
        // exact, case-sensitive string equality; any other field type falls through to
        // ChangeLogValueProvider.
        if (column.FieldType == FieldType.Lookup.ToString()
            || column.FieldType == StringLookupCache.Get(512881630)
            || column.FieldType == StringLookupCache.Get(512881602))
        {
            return new ChangeLogLookupLoader(configuration, column);
        }
        return new ChangeLogValueProvider(configuration, column);
    }
}
