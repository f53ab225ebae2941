/*
 * Extends the CAML configuration with a field name, a lookup name and a SupportFullCAML flag,
 * which defaults to false until set. Each is stored exactly as given, with no validation, and
 * nothing ties them to the inherited View or Caml values.
 */
namespace zenririx.SPApps.Common.CamlQuery.Models
{
    public class CamlConfigurationModel : BaseCamlConfigurationModel
    {
        private string fieldName;
        private string lookupName;
        private bool supportFullCAML;

        public string FieldName
        {
            get
            {
                return fieldName;
            }
            set
            {
                fieldName = value;
            }
        }

        public string LookupName
        {
            get
            {
                return lookupName;
            }
            set
            {
                lookupName = value;
            }
        }

        public bool SupportFullCAML
        {
            get
            {
                return supportFullCAML;
            }
            set
            {
                supportFullCAML = value;
            }
        }
    }
}
