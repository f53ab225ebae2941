/*
 * BeginsWith comparison read from XML. VerifyFilter returns null instead of an in-memory
 * predicate, and GetFieldNames reports no fields, overriding the FieldRef name that
 * ComparisonFilter would return.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("BeginsWith")]
    public class BeginsWithFilter : ComparisonFilter
    {
        #region Public Instance Methods

        public override Expression<Func<LocalListItem, bool>> VerifyFilter()
        {
            return null;
        }


        public override System.Collections.Generic.IEnumerable<string> GetFieldNames()
        {
            return new string[] { };
        }
        #endregion
    }
}
