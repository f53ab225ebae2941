/*
 * XML shape of a Values element holding several ExpectedValue entries. Normalize expands each
 * entry whose text contains MultipleValuesDelimiter into one entry per part, so later code sees
 * single values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.CamlQuery.Common
{
    public class ValuesElement
    {
        #region Public Instance Properties

        [XmlAttribute]
        public string MultipleValuesDelimiter { get; set; }

        [XmlElement("Value")]
        public List<ExpectedValue> Values { get; set; }

        [XmlAttribute]
        public string ProviderType { get; set; }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Splits multiple Values into different ExpectedValues 
        /// </summary>
        public void Normalize()
        {
            if (!string.IsNullOrEmpty(MultipleValuesDelimiter) &&
            Values != null &&
            0 < Values.Count)
            {
                List<ExpectedValue> existingExp = Values;
                Values = new List<ExpectedValue>();

                for (int i = 0; i < existingExp.Count; i++)
                {
                    ExpectedValue exp = existingExp[i];
                    List<ExpectedValue> expectedValues = new List<ExpectedValue> { exp };
                    string value = exp.GetValue();
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Example with delimiter ";": "a;;b" splits into "a", "", "b"; the empty
                        // part is dropped, giving two entries, "a" and "b". A value without the
                        // delimiter yields one part and keeps its original instance.
                        var splitted = value.Split(new string[] { MultipleValuesDelimiter }, System.StringSplitOptions.None);
                        if (1 < splitted.Length)
                        {
                            // Each part copies the source attributes, but Today and SpecificValue
                            // are shared references, not copies. A value such as ";" yields only
                            // empty parts, so that entry disappears from Values.
                            expectedValues = splitted.Where(s => !string.IsNullOrEmpty(s))
                            .Select(s => new ExpectedValue
                            {
                                Type = exp.Type,
                                ProviderType = exp.ProviderType,
                                Value = s,
                                IncludeTimeValue = exp.IncludeTimeValue,
                                Today = exp.Today,
                                SpecificValue = exp.SpecificValue
                            }).ToList();
                        }
                    }
                    Values.AddRange(expectedValues);
                }
            }
        }

        #endregion
    }
}
