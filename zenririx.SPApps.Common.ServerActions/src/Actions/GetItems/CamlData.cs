/*
 * Result of CAMLProvider.GetCamlXml: the query XML string and the view field names, both null
 * until assigned.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetItems
{
    public class CamlData
    {
        private string caml = null;
        private List<string> viewFields = null;

        public CamlData() { }

        public string Caml 
        {
            get => caml;
            set => caml = value;
        }

        public List<string> ViewFields 
        { 
            get => viewFields; 
            set => viewFields = value; 
        }
    }
}
