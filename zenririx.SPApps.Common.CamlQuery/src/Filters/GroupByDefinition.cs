/*
 * Turns a group-by definition read from XML into one GroupInfo per referenced field, carrying each
 * field's name and sort direction and deriving a shared visibility flag from the Collapse
 * attribute.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    public class GroupByDefinition : GroupOrderBaseItem
    {
        public GroupByDefinition()
            : base()
        {
        }

        [XmlAttribute]
        public string Collapse { get; set; }

        public IEnumerable<GroupInfo> GetGroupByConditions()
        {
            // Convert.ToBoolean treats a null Collapse as false, so the flag becomes true; "TRUE"
            // in any case gives false, and text such as "1" throws FormatException.
            var showUnrenderedGroup = !Convert.ToBoolean(Collapse);

            // ToArray runs the projection once here, so every GroupInfo receives the same
            // visibility flag and later changes to FieldReferences do not alter the result.
            return FieldReferences.Select(fieldRef => new GroupInfo(fieldRef.Name, fieldRef.Ascending, true, showUnrenderedGroup)).ToArray();
        }
    }
}
