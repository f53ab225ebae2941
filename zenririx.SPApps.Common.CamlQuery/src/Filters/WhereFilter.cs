/*
 * Represents a query's where clause: one root filter element plus an optional Condition attribute.
 * Filter applies the root's predicate to a queryable of list items, Normalize tidies the condition
 * and lets the root swap itself for a replacement, and Merge combines two where clauses with an
 * AndFilter. A missing root means no filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using zenririx.SPApps.Common.CamlQuery.Common;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    public class WhereFilter
    {
        private FilterElement filterElement;
        private string condition;

        public WhereFilter()
        {
        }

        /// <summary>
        /// The root filter can be any FilterElement subclass; the attribute is named for resolving
        /// the element types from the FilterElement assembly.
        /// </summary>
        [XmlElementsFromAssembly(typeof(FilterElement))]
        public FilterElement FilterElement
        {
            get
            {
                return filterElement;
            }
            set
            {
                filterElement = value;
            }
        }

        public IQueryable<LocalListItem> Filter(IQueryable<LocalListItem> listItems)
        {
            // A null source gives null back rather than an empty query.
            if (listItems == null)
            {
                return null;
            }

            if (FilterElement != null)
            {
                var filter = FilterElement.VerifyFilter();

                // The predicate is passed to Where as an expression tree, so the query provider
                // translates it rather than running it in memory.
                return listItems.Where(filter);
            }

            return listItems;
        }

        public IEnumerable<string> GetFieldNames()
        {
            // Returns an empty array when there is no root, so callers can always enumerate the
            // result.
            return FilterElement == null ? new string[] { } : FilterElement.GetFieldNames();
        }

        public List<T> FindFilterElements<T>()
            where T : FilterElement
        {
            // Unlike GetFieldNames, this returns null rather than an empty list when there is no
            // root element.
            return FilterElement == null ? null : FilterElement.GetFilter<T>();
        }

        [XmlAttribute]
        public string Condition
        {
            get
            {
                return condition;
            }
            set
            {
                condition = value;
            }
        }

        public void Normalize()
        {
            // "AndAlso" matches in any case, but "and" only in lower case; either one is written
            // back as "AndAlso" and the filter element is kept.
            if (string.Equals(Condition, "AndAlso", StringComparison.OrdinalIgnoreCase) || Condition == "and")
            {
                Condition = "AndAlso";
            }

            if (FilterElement != null)
            {
                // The element is normalized before being asked for a replacement, so the
                // replacement is chosen from its normalized state; a null replacement keeps the
                // current element.
                FilterElement.Normalize();

                var replacement = FilterElement.GetReplacement();

                if (replacement != null)
                {
                    FilterElement = replacement;
                }
            }
        }

        public void Merge(WhereFilter anotherWhere)
        {
            // With both roots present, this one becomes the first and the other the second child
            // of a new AndFilter; with only the other present, it is adopted; otherwise nothing
            // changes.
            if (FilterElement != null && anotherWhere.FilterElement != null)
            {
                FilterElement = new AndFilter()
                {
                    FilterElements = new FilterElement[] { FilterElement, anotherWhere.FilterElement }
                };
            }
            else if (anotherWhere.FilterElement != null)
            {
                FilterElement = anotherWhere.FilterElement;
            }
        }
    }
}
