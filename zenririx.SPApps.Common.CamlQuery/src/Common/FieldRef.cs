/*
 * XML shape of a CAML FieldRef: the field Name plus Ascending and LookupId attributes, all kept as
 * raw strings without parsing.
 */
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Common
{
    public class FieldRef
    {
        #region Property Name

        [XmlAttribute]
        public string Name { get; set; }

        #endregion
        #region Property Ascending

        [XmlAttribute]
        public string Ascending { get; set; }

        #endregion
        #region Property LookupId

        [XmlAttribute]
        public string LookupId { get; set; }

        #endregion
    }
}
