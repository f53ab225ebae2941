/*
 * Adds a ValueProviderConfiguration setting to the logger, change log, action and timestamp of the
 * base configuration.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Calculating
{
    public abstract class RecalculateActionConfiguration : BaseActionConfiguration
    {
        public ValueProviderConfiguration ValueProviderConfiguration { get; set; }
    }
}
