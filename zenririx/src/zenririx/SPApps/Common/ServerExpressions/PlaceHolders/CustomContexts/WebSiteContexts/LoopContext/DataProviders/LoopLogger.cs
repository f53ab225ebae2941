/*
 * Holds the parameters of one loop evaluation, plus the tenant and web URL, and turns them into
 * telemetry properties. A LoopLogger receives its LoopLoggerData through the base constructor.
 * GetLogInfo starts from the base telemetry and adds one property per model field.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders
{
    /// <summary>
    /// Has the same six loop fields as LoopParametersInfo, plus TenantId and WebUrl, so a parsed
    /// loop call can be copied over field by field.
    /// </summary>
    public class LoopLoggerData
    {
        public System.Guid TenantId { get; set; }
        public string WebUrl { get; set; }
        public string ListIdentifier { get; set; }
        public string Expression { get; set; }
        public string View { get; set; }
        public string Caml { get; set; }
        public string RowLimit { get; set; }
        public string FilterLookupField { get; set; }
    }
    public class LoopLogger : BaseGenericLogger<LoopLoggerData>
    {
        public LoopLogger(LoopLoggerData model) : base(model)
        {
        }
        public override TelemetryInfo GetLogInfo()
        {
            var retVal = base.GetLogInfo();
            // Without a model, the base telemetry is returned unchanged.
            if (Entity != null)
            {
                // A new dictionary replaces any Properties the base set. Missing string parameters
                // become null entries through ?. rather than failing. TenantId is a Guid, so it
                // always yields text.
                retVal.Properties = new Dictionary<string, string>()
                {
                    { nameof(Entity.ListIdentifier), Entity.ListIdentifier?.ToString() },
                    { nameof(Entity.Expression), Entity.Expression?.ToString() },
                    { nameof(Entity.View), Entity.View?.ToString() },
                    { nameof(Entity.Caml), Entity.Caml?.ToString() },
                    { nameof(Entity.RowLimit), Entity.RowLimit?.ToString() },
                    { nameof(Entity.FilterLookupField), Entity.FilterLookupField?.ToString() },
                    { nameof(Entity.TenantId), Entity.TenantId.ToString() },
                    { nameof(Entity.WebUrl), Entity.WebUrl },
                };
                retVal.Properties[nameof(Entity.TenantId)] = this.Entity.TenantId.ToString();
                retVal.Properties[nameof(Entity.WebUrl)] = this.Entity.WebUrl;
            }
            return retVal;
        }
    }
}
