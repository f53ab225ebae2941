/*
 * Holds a parsed View and a raw CAML string side by side; the two are stored independently, so
 * setting one never updates the other.
 */
using zenririx.SPApps.Common.CamlQuery.CAML;

namespace zenririx.SPApps.Common.CamlQuery.Models
{
    public class BaseCamlConfigurationModel
    {
        private View view;
        private string caml;

        public View View
        {
            get
            {
                return view;
            }
            set
            {
                view = value;
            }
        }

        public string Caml
        {
            get
            {
                return caml;
            }
            set
            {
                caml = value;
            }
        }
    }
}
