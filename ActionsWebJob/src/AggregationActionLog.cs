/*
 * Extends the base calculation telemetry with the aggregation's identity and its source and target
 * settings, so log entries for an aggregation action carry its configuration.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

internal sealed class AggregationActionLog : CalculationLogger<Aggregation>
{
    internal AggregationActionLog(Aggregation aggregation, Action action, string solutionId) : base(aggregation, action, solutionId)
    {
    }

    public override TelemetryInfo GetLogInfo()
    {
        var info = base.GetLogInfo();
        // Without an aggregation entity only the base properties are returned. The lookup ids used
        // for source column name, source column type and source list URL match those in
        // MetadataActionLog, so both loggers write those values under the same property keys.
        if (Entity != null)
        {
            info.Properties[StringLookupCache.Get(512882883)] = Entity.Id.ToString();
            info.Properties[StringLookupCache.Get(512882927)] = Entity.TargetColumnName;
            info.Properties[StringLookupCache.Get(512882834)] = Entity.TargetListUrl;
            info.Properties[StringLookupCache.Get(512882874)] = Entity.Filter;
            info.Properties[StringLookupCache.Get(512882863)] = Entity.SourceColumnName;
            info.Properties[StringLookupCache.Get(512883542)] = Entity.SourceColumnType;
            info.Properties[StringLookupCache.Get(512883521)] = Entity.SourceListUrl;
            info.Properties[StringLookupCache.Get(512883565)] = Entity.SourceListId.ToString();
            info.Properties[StringLookupCache.Get(512883480)] = Entity.SourceLookupColumnName;
        }
        return info;
    }
}
