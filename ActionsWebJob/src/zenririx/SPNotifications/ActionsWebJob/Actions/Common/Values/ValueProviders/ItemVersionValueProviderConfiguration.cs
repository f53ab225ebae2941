/*
 * Value-provider settings that add a single change-log entity to the shared list, web and tenant
 * fields.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders
{
    public class ItemVersionValueProviderConfiguration : ValueProviderConfigurationBase
    {
        public ItemVersionValueProviderConfiguration()
        {
        }

        public ChangeLog ChangeLog { get; set; }
    }
}
