/*
 * Supplies field values for expression evaluation directly from a single ListItem, with no version
 * history behind them.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    public class ListItemValuesProvider : IEvaluationFieldValuesProvider
    {
        private readonly ListItem _listItem;

        public ListItem ListItem => this._listItem;

        public ListItemValuesProvider(ListItem item)
        {
            this._listItem = item;
        }

        public Dictionary<string, object> GetFieldValues()
        {
            // Returns whatever the item's FieldValues property holds, with no merging or time zone
            // conversion.
            return this.ListItem.FieldValues;
        }

        public Dictionary<string, object> GetOriginalFieldValues(Dictionary<string, object> fieldValues)
        {
            // The result is always an empty dictionary whatever is passed in, since a plain item
            // has no earlier version to supply original values.
            return new Dictionary<string, object>();
        }
    }
}
