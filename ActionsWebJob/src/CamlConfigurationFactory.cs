/*
 * Builds the CAML configuration for an aggregation from its filter, its source column and its
 * lookup column.
 */
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

internal sealed class CamlConfigurationFactory
{
    public static CamlConfigurationModel BuildCamlConfiguration(Aggregation aggregation, bool flag)
    {
        var configuration = new CamlConfigurationModel();
        configuration.Caml = aggregation.Filter;
        configuration.FieldName = aggregation.SourceColumnName;
        // A null or empty lookup column name falls back to a cached string.
        configuration.LookupName = string.IsNullOrEmpty(aggregation.SourceLookupColumnName)
            ? StringLookupCache.Get(512883517)
            : aggregation.SourceLookupColumnName;
        return configuration;
    }
}
