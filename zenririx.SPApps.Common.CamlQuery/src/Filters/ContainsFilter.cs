/*
 * Contains comparison read from XML. Like BeginsWith, it returns a null predicate from
 * VerifyFilter and an empty field name list.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Xml.Serialization;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("Contains")]
    public class ContainsFilter : ComparisonFilter
    {
        #region Public Instance Methods

        public override Expression<Func<LocalListItem, bool>> VerifyFilter()
        {
            return null;
        }

        public override System.Collections.Generic.IEnumerable<string> GetFieldNames( )
        {
            return new string [] { };
        }
        #endregion
    }
}
