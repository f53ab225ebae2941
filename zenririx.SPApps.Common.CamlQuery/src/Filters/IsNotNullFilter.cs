/*
 * Gives a comparison filter the XML type name "IsNotNull" for serialization; GetFieldNames yields
 * a freshly created empty array, so callers can loop over it without checking for null.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("IsNotNull")]
    public class IsNotNullFilter : ComparisonFilter
    {
        public IsNotNullFilter()
            : base()
        {
        }

        public override Expression<Func<LocalListItem, bool>> VerifyFilter()
        {
            return null;
        }

        public override IEnumerable<string> GetFieldNames()
        {
            return new string[0];
        }
    }
}
