/*
 * XML shape of a Today element with an integer OffsetDays attribute.
 */
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Common
{
    [XmlType("Today")]
    public class Today
    {
        #region Property OffsetDays

        [XmlAttribute]
        public int OffsetDays { get; set; }

        #endregion
    }
}
