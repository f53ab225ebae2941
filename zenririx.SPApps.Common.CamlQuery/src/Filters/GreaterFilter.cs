/*
 * Gives a comparison filter the XML type name "Gt" for serialization; GetFieldNames answers with
 * an empty array, not null, so callers can enumerate it without a check.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("Gt")]
    public class GreaterFilter : ComparisonFilter
    {
        public GreaterFilter()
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
