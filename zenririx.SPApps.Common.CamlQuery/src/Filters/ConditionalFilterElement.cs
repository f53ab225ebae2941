/*
 * Base for logical filter nodes, such as And, that hold child filters read from XML. Normalize
 * reshapes the tree so that no node has more children than GetMaxchildrenOccurances allows,
 * pushing the surplus into a nested node made by CreateNewFilter. It also replaces each child with
 * whatever that child's GetReplacement returns. GetFieldNames and GetFilter walk the children
 * recursively.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    public abstract class ConditionalFilterElement : FilterElement
    {
        #region Public Instance Methods

        [XmlElementsFromAssembly(typeof(FilterElement))]
        public FilterElement[] FilterElements { get; set; }


        public override IEnumerable<string> GetFieldNames()
        {
            var lstFieldNames = new List<string>();
            if (null != FilterElements)
            {
                foreach (var filterEleme in FilterElements)
                {
                    if (null != filterEleme)
                        lstFieldNames.AddRange(filterEleme.GetFieldNames());
                }
            }
            return lstFieldNames;
        }

        public override List<T> GetFilter<T>()
        {
            // The base returns this node in a list when it is itself a T. The children are
            // searched only if FilterResultHelper.Any rejects that list, and their null results
            // are dropped.
            var filter = base.GetFilter<T>();
            filter = filter.Where(f => f != null).ToList();
            if (FilterResultHelper.Any(filter))
            {
                return filter;
            }
            return FilterElements.SelectMany(f => f.GetFilter<T>().Where(r => r != null)).ToList();
        }

        public override void Normalize()
        {
            if (FilterElements != null)
            {
                var maxOccurrances = GetMaxchildrenOccurances();

                if (maxOccurrances < FilterElements.Length)
                {
                    var feNew = FilterElements.ToList();
                    // Example with a limit of 2 and children a, b, c: tempFeList takes b and c,
                    // RemoveRange leaves a, and a new node holding b and c is appended, giving a,
                    // New(b, c).
                    var tempFeList = feNew.GetRange(maxOccurrances - 1, FilterElements.Length - 1);

                    feNew.RemoveRange(maxOccurrances - 1, FilterElements.Length - maxOccurrances + 1);

                    var newConditionalElement = CreateNewFilter();
                    feNew.Add(newConditionalElement);
                    FilterElements = feNew.ToArray();
                    newConditionalElement.FilterElements = tempFeList.ToArray();

                    // Recursion splits further, so four children a, b, c, d end as a, New(b,
                    // New(c, d)).
                    newConditionalElement.Normalize();
                }
                else if (FilterElements.Length > 0)
                {
                    var feNew = FilterElements.ToList();
                    for (var i = 0; i < FilterElements.Length; i++)
                    {
                        var el = FilterElements[i];
                        el.Normalize();

                        var rep = el.GetReplacement();
                        // A child that returns itself stays; null removes it, and any other
                        // element takes its slot. So an empty child node disappears and a
                        // one-child node collapses into its only child.
                        if (!ReferenceEquals(rep, el))
                        {
                            if (rep == null)
                            {
                                feNew.Remove(el);
                            }
                            else
                            {
                                feNew[feNew.IndexOf(el)] = rep;
                            }
                        }
                    }

                    FilterElements = feNew.ToArray();
                }
            }
        }

        protected abstract ConditionalFilterElement CreateNewFilter();

        public override FilterElement GetReplacement()
        {
            if (FilterElements == null ||
            FilterElements.Length == 0)
            {
                return null;
            }
            else if (FilterElements.Length == 1)
            {
                return FilterElements[0];
            }
            return base.GetReplacement();
        }

        #endregion
    }
}
