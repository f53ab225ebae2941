using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Serialization;
using zenririx.SPApps.Common.CamlQuery.Common;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    /// <summary>
    /// Base of every filter tree node; subclasses are found through XmlElementsFromAssembly when
    /// serializing.
    /// </summary>
    public abstract class FilterElement
    {
        private string type;

        /// <summary>
        /// Kind of the filtered field given with the filter (e.g. "TermIdSingle", "TermIdMulti"); empty when not given.
        /// </summary>
        [XmlAttribute]
        public string Type
        {
            get { return type ?? string.Empty; }
            set { type = value; }
        }

        public bool ShouldSerializeType()
        {
            return !string.IsNullOrEmpty(type);
        }

        #region Public Instance Methods

        public abstract Expression<Func<LocalListItem, bool>> VerifyFilter();
        public abstract System.Collections.Generic.IEnumerable<string> GetFieldNames();

        public virtual List<T> GetFilter<T>()
        where T : class
        {
            var item = this as T;
            return item == null ? new List<T>() : new List<T> { item };
        }

        /// <summary>
        /// Normalizes a filterelement in the sense that in CAML and CASL only two 
        /// childelements are allowed within a ConditionalFilterElement. 
        /// In cascade mode only an implicit and is allowed
        /// </summary>
        public virtual void Normalize()
        { }

        /// <summary>
        /// Gets the amount of allowed Occurances for children. (2 for And, Or, 1 for Not)
        /// </summary>
        public virtual int GetMaxchildrenOccurances()
        {
            // The default is two children per conditional element, as in CAML.
            return 2;
        }

        /// <summary>
        /// Gets the Replacement for the Element, if this returns null, 
        /// the element should be removed from the query tree
        /// </summary>
        public virtual FilterElement GetReplacement()
        {
            return this;
        }
        #endregion
    }
}
