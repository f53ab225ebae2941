/*
 * Adds the metadata inheritance entity's id and its source and target column and list details to
 * the base calculation telemetry, so metadata action logs carry that configuration.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

internal sealed class MetadataActionLog : CalculationLogger<MetadataInheritance>
{
    internal MetadataActionLog(MetadataInheritance metadataInheritance, Action action, string solutionId) : base(metadataInheritance, action, solutionId)
    {
    }

    public override TelemetryInfo GetLogInfo()
    {
        var info = base.GetLogInfo();
        // A null entity leaves only the base properties; the source property keys are shared with
        // AggregationActionLog.
        if (Entity != null)
        {
            info.Properties[StringLookupCache.Get(512881789)] = Entity.Id.ToString();
            info.Properties[StringLookupCache.Get(512881770)] = Entity.TargetColumnName;
            info.Properties[StringLookupCache.Get(512881677)] = Entity.TargetListUrl;
            info.Properties[StringLookupCache.Get(512882863)] = Entity.SourceColumnName;
            info.Properties[StringLookupCache.Get(512883542)] = Entity.SourceColumnType;
            info.Properties[StringLookupCache.Get(512883521)] = Entity.SourceListUrl;
        }
        return info;
    }
}
