/*
 * Configuration for recalculate actions, adding the value-provider settings to
 * BaseActionConfiguration.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Calculating
{
    public abstract class RecalculateActionConfiguration : BaseActionConfiguration
    {
        public ValueProviderConfiguration ValueProviderConfiguration { get; set; }
    }
}
