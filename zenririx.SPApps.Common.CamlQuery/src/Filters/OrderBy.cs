/*
 * Holds a sort order as field references taken from GroupOrderBaseItem and can take in a second
 * order through Merge. Order hands the item query straight back when either input query is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using zenririx.SPApps.Common.CamlQuery.Common;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    public class OrderBy : GroupOrderBaseItem
    {
        public OrderBy()
            : base()
        {
        }

        public IQueryable<LocalListItem> Order(IQueryable<LocalListItem> listItems, IQueryable<LocalListItemValue> localListItemValues)
        {
            IOrderedQueryable<LocalListItem> res = null;

            if (localListItemValues == null || listItems == null)
            {
                return listItems;
            }

            foreach (var fieldRef in FieldReferences)
            {
                var fieldName = fieldRef.Name;
            }

            return res ?? listItems;
        }

        /// <summary>
        /// If both orders have fields, this order's fields come first, each copied with Ascending
        /// set to "FALSE", followed by the other's fields unchanged; for example [Title ascending]
        /// merged with [Created] gives [Title descending, Created]. If only the other has fields,
        /// its array itself is adopted, not a copy; if the other has none, nothing changes.
        /// </summary>
        public void Merge(OrderBy anotherOrderBy)
        {
            if (FieldReferences.Length != 0 && anotherOrderBy.FieldReferences.Length != 0)
            {
                List<FieldRef> fieldRefs = new List<FieldRef>();
                FieldReferences.ToList().ForEach(f => fieldRefs.Add(new FieldRef() { Name = f.Name, Ascending = "FALSE" }));
                fieldRefs.AddRange(anotherOrderBy.FieldReferences);

                FieldReferences = fieldRefs.ToArray();
            }

            else if (anotherOrderBy.FieldReferences.Length != 0)
            {
                FieldReferences = anotherOrderBy.FieldReferences;
            }
        }
    }
}
