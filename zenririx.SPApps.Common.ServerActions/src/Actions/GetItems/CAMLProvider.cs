/*
 * Turns a stored CAML query string into normalized CAML text plus the internal names of its view
 * fields, using the View type from the CAML library.
 */
using zenririx.SPApps.Common.CamlQuery.CAML;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq;
using View = zenririx.SPApps.Common.CamlQuery.CAML.View;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetItems
{
    public class CAMLProvider
    {
        #region Properties
        /// <summary>
        /// Set once in the constructor and read through GetModel.
        /// </summary>
        private CamlModel _camlModel;
        #endregion


        #region Constructor
        public CAMLProvider(CamlModel model)
        {
            this.SetModel(model);
        }
        #endregion

        #region Methods
        private CamlModel GetModel()
        {
            return this._camlModel;
        }

        private void SetModel(CamlModel idModel)
        {
            this._camlModel = idModel;
        }

        /// <summary>
        /// An empty or null Query yields a fresh View. The view is normalized against the given
        /// context before its CAML and view fields are read, so both reflect the normalized form.
        /// </summary>
        public CamlData GetCamlXml(ClientContext context)
        {
            var caml = (string.IsNullOrEmpty(GetModel().Query)) ? new View() : View.GetFromCaml(GetModel().Query);
            caml.NormalizeEx(context);
            var captionCaml = caml.GetCAML();
            var fieldViewCaml = GetViewFields(caml);
            return new CamlData()
            {
                Caml = captionCaml,
                ViewFields = fieldViewCaml
            };
        }

        /// <summary>
        /// Returns an empty list, never null, when the view has no view fields.
        /// </summary>
        private List<string> GetViewFields(View view)
        {
            var viewFields = new List<string>();
            var viewFieldsRef = view.ViewFields;
            if (viewFieldsRef != null && viewFieldsRef.Count > 0)
            {
                // Get internal names
                viewFields = viewFieldsRef.Select(item => item.Name).ToList();
            }
            return viewFields;
        }
        #endregion
    }

    public class CamlData
    {
        public string Caml { get; set; }
        public List<string> ViewFields { get; set; }
    }
}
