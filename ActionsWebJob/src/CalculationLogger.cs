/*
 * Builds the telemetry for a calculation. It starts from the base logger's properties. When an
 * entity is set, it adds the entity's tenant, web URL, id and type. It then copies in the
 * properties that ActionLogger produces for the stored action and web URL.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Actions;
using zenririx.SPNotifications.DataAccess.Entities;

/// <summary>
/// Extends the calculation base logger to add more information when logging the calculation.
/// </summary>
internal abstract class CalculationLogger<T0> :
    BaseGenericLogger<T0> where T0 : CalculationBase
{
    private readonly string _webUrl;

    private readonly Action _action;

    protected CalculationLogger(T0 aggregation, Action action, string webUrl)
        :base(aggregation)
    {
        this._webUrl = webUrl;
        this._action = action;
    }

    public override TelemetryInfo GetLogInfo()
    {
        var logInfo = base.GetLogInfo();

        // When Entity is null, the calculation keys are skipped, and only the base and action
        // properties are logged.
        if (Entity != null)
        {
            logInfo.Properties["TenantId"] = Entity.TenantId.ToString();
            logInfo.Properties["WebUrl"] = Entity.WebUrl;
            logInfo.Properties["CalculationId"] = Entity.Id.ToString();
            logInfo.Properties["CalculationType"] = Entity.Type.ToString();
            // UserErrorWriter reads this numeric form as an int for UserError.CalculationType; the
            // name form above would not parse.
            logInfo.Properties["CalculationTypeValue"] = ((int)Entity.Type).ToString();
        }

        var calculationLogInfo = ActionLogger.GetLogInfo(_action, _webUrl);

        // The action properties are copied last by indexer, so any key already set above is
        // replaced.
        foreach (var item in calculationLogInfo.Properties)
        {
            logInfo.Properties[item.Key] = item.Value;
        }

        return logInfo;

    }
}
