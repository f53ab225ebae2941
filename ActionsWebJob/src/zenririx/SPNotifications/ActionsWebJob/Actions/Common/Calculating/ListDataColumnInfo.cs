/*
 * Describes one list column by its field name and type, plus its related list.
 */
using System;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating
{
    public class ListDataColumnInfo
    {
        public string FieldName { get; set; }

        public string FieldType { get; set; }

        public Guid? RelatedListId { get; set; }

        public string RelatedListUrl { get; set; }
    }
}
