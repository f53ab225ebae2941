/*
 * Holds, for one column being processed, its field name and type, its database field name, the
 * repository its values go to, and its change log column.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating
{
    public class InitActionColumnProcessingItem
    {
        public string FieldType { get; set; }

        public string FieldName { get; set; }

        public string DataBaseFieldName { get; set; }

        public IListValuesRepository Repository { get; set; }

        public ChangeLogColumn ChangeLogColumn { get; set; }
    }
}
