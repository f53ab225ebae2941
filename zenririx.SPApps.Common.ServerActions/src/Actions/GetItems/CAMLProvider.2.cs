/*
 * Turns a stored CAML query string into normalised query XML plus the list of view field names.
 * GetCamlXml parses the model's query, or starts from an empty View when the query is null or
 * empty. It then normalises the view against the given ClientContext, serialises it back and pairs
 * it with the names from GetViewFieldNames in a CamlData.
 */
using zenririx.SPApps.Common.CamlQuery;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetItems
{
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json.Linq;
    using zenririx.SPApps.Common.CamlQuery.Common;
    using zenririx.SPApps.Common.CamlQuery.Util;
    using CAML = zenririx.SPApps.Common.CamlQuery.CAML;

    public class CAMLProvider
    {
        private CamlModel caml = null;

        public CAMLProvider(CamlModel model) => this.caml = model;

        private CamlModel GetModel() { return caml;  }
        private void SetModel(CamlModel model) { this.caml = model; }
        public CamlData GetCamlXml(ClientContext context)
        {
            CAML.View v = string.IsNullOrEmpty(GetModel().Query)
                ? new CAML.View()
                : CAML.View.GetFromCaml(GetModel().Query);

            // Normalisation runs before serialisation, so the returned XML reflects the normalised
            // view.
            v.NormalizeEx(context);

            var query = v.GetCAML();

            var viewfields = this.GetViewFieldNames(v);
            var result = new CamlData()
            {
                Caml = query,
                ViewFields = viewfields,
            };

            return result;
        }

        /// <summary>
        /// Returns an empty list, never null, when the view has no view fields.
        /// </summary>
        private List<string> GetViewFieldNames(CAML.View v)
        {
            // transform the viewfields into a list of strings
            var result = new List<string>();

            var viewfields = v.ViewFields;
            if (viewfields != null && viewfields.Count > 0)
            {
                result = viewfields.Select(vf => vf.Name).ToList();
            }

            return result;
        }
    }
}
