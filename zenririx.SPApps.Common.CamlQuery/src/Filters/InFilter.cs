/*
 * Models an "In" filter: a field reference, a list of expected values held in a separate Values
 * element, and an optional FilterMetadata attribute. The value list exists only inside
 * ValuesElement; Values and ExpectedValues both read through it, and ValuesElement creates itself
 * on first read. Normalize passes on to the values before the base class.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    [XmlType("In")]
    public class InFilter : FilterElement
    {
        /// <summary>
        /// Backing field for ValuesElement; it stays null until that property is first read or
        /// assigned.
        /// </summary>
        private ValuesElement valuesElement;
        private FieldRef fieldRef;
        private string metadata;

        public InFilter()
            : base()
        {
        }

        [XmlElement]
        public FieldRef FieldRef
        {
            get
            {
                return fieldRef;
            }
            set
            {
                fieldRef = value;
            }
        }

        /// <summary>
        /// Excluded from XML because the same list is already written through ValuesElement;
        /// without XmlIgnore the values would appear twice.
        /// </summary>
        [XmlIgnore]
        public List<ExpectedValue> Values
        {
            get
            {
                return ValuesElement.Values;
            }
            set
            {
                ValuesElement.Values = value;
            }
        }

        /// <summary>
        /// The listed values, read under their other name.
        /// </summary>
        [XmlIgnore]
        public List<ExpectedValue> ExpectedValues
        {
            get { return Values; }
        }

        [XmlElement("Values")]
        public ValuesElement ValuesElement
        {
            // Because an empty element is created on demand, Values never finds a null holder, and
            // a serialized InFilter gets a Values element even with no values.
            get
            {
                if (valuesElement == null)
                    valuesElement = new ValuesElement();

                return valuesElement;
            }
            set
            {
                valuesElement = value;
            }
        }

        [XmlAttribute("FilterMetadata")]
        public string Metadata
        {
            get
            {
                return metadata;
            }
            set
            {
                metadata = value;
            }
        }

        public override System.Linq.Expressions.Expression<Func<LocalListItem, bool>> VerifyFilter()
        {
            return null;
        }

        public override IEnumerable<string> GetFieldNames()
        {
            return new string[0];
        }

        public override void Normalize()
        {
            // Values are normalized before the base class runs; reading ValuesElement here also
            // creates an empty element if none was set.
            ValuesElement.Normalize();
            base.Normalize();
        }
    }
}
