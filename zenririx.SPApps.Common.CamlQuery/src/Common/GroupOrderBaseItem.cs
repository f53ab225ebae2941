using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Common
{
    public class GroupOrderBaseItem
    {
        /// <summary>
        /// Starts with an empty array so GetFieldNames works before any FieldRef has been
        /// deserialized.
        /// </summary>
        public GroupOrderBaseItem()
        {
            FieldReferences = new FieldRef[0];
        }
        #region Property FieldReferences

        [XmlElement("FieldRef", typeof(FieldRef))]
        public FieldRef[] FieldReferences { get; set; }

        #endregion

        /// <summary>
        /// return enumerable of fieldrefs from the instance.
        /// this is useful if the viewfields are specified
        /// </summary>
        /// <returns>list of fields names uses in this view</returns>
        public IEnumerable<string> GetFieldNames()
        {
            // Entries whose Name attribute is absent yield null in the result.
            return FieldReferences.Select(x => x.Name).ToList();
        }
    }
}
