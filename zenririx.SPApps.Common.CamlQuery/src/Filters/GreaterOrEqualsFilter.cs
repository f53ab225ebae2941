/*
 * Gives a comparison filter the XML type name "Geq" for serialization; its GetFieldNames returns a
 * new empty array rather than null, so enumerating it needs no null check.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("Geq")]
    public class GreaterOrEqualsFilter : ComparisonFilter
    {
        public GreaterOrEqualsFilter()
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
