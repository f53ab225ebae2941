/*
 * Base for filters that compare one FieldRef with one ExpectedValue, both read from XML;
 * subclasses supply the predicate.
 */
using zenririx.SPApps.Common.CamlQuery.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    public abstract class ComparisonFilter : FilterElement
    {
        #region Public Instance Properties

        [XmlElement]
        public FieldRef FieldRef { get; set; }
        [XmlElement(typeof(ExpectedValue))]
        public ExpectedValue Value { get; set; }

        /// <summary>
        /// The compared value, read under its other name.
        /// </summary>
        [XmlIgnore]
        public ExpectedValue ExpectedValue
        {
            get { return Value; }
        }

        #endregion

        #region Public Instance Methods

        public override IEnumerable<string> GetFieldNames()
        {
            // Reports the single referenced field; BeginsWith and Contains override this to report
            // none.
            return new string[] { FieldRef.Name };
        }

        public override void Normalize()
        {
            // A filter without a Value skips value normalization; the base Normalize does nothing.
            if (null != Value)
            {
                Value.Normalize();
            }
            base.Normalize();
        }
        #endregion
    }
}
