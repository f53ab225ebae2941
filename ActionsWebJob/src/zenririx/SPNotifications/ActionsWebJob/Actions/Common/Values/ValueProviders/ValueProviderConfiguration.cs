/*
 * Value-provider settings that add the change-log columns to compute to the shared list, web and
 * tenant fields; the list starts null.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders
{
    public class ValueProviderConfiguration : ValueProviderConfigurationBase
    {
        private List<ChangeLogColumn> _changeLogColumns;

        public ValueProviderConfiguration()
        {
        }

        public List<ChangeLogColumn> ChangeLogColumns
        {
            get => _changeLogColumns;
            set => _changeLogColumns = value;
        }
    }
}
