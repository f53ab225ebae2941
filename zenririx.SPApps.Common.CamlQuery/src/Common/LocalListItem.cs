/*
 * In-memory list item holding its field values as a list of field/value pairs, which the filter
 * predicates query by field name.
 */
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.CamlQuery.Common
{
    public class LocalListItem
    {
        public LocalListItem()
        {
            Values = new List<LocalListItemValue>();
        }
        #region Public Instance Properties

        public virtual int Id { get; set; }
        public virtual int ListId { get; set; }
        public virtual List<LocalListItemValue> Values { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Retrieves the field value for the specified field
        /// </summary>
        public string GetFieldValue(string field)
        {
            // Returns the first entry whose Field matches exactly, so any later duplicates are
            // ignored; returns null when no entry matches.
            return Values.FirstOrDefault(v => v.Field == field)?.Value;
        }

        public LocalListItemValue GetValue(string field)
        {
            return Values.FirstOrDefault(v => v.Field == field);
        }

        #endregion
    }
}
