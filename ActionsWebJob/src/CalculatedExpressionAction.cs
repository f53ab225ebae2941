/*
 * Adds the calculated expression's id, target column, target list URL and expression to the
 * telemetry properties built by the base logger. When Entity is null, the base properties are
 * returned unchanged.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

internal sealed class CalculatedExpressionAction : CalculationLogger<CalculatedExpression>
{
    #region Constructor

    internal CalculatedExpressionAction(CalculatedExpression executeParameters, zenririx.SPNotifications.DataAccess.Entities.Action action, string queueItemCorrelationId) : base(executeParameters, action, queueItemCorrelationId)
    {
    }
    #endregion

    public override TelemetryInfo GetLogInfo()
    {
        TelemetryInfo logInfo = base.GetLogInfo();

        if (this.Entity != null)
        {
            // The indexer overwrites any property the base already set under the same key, where
            // Add would throw.
            logInfo.Properties[StringLookupCache.lh(512882035)] = this.Entity.Id.ToString();
            logInfo.Properties[StringLookupCache.lh(512881950)] = this.Entity.TargetColumnName;
            logInfo.Properties[StringLookupCache.lh(512881925)] = this.Entity.TargetListUrl;
            logInfo.Properties[StringLookupCache.lh(512881965)] = this.Entity.Expression;
        }

        return logInfo;
    }
}
