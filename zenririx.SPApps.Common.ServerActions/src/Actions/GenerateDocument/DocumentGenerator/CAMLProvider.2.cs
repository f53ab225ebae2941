/*
 * Builds CAML view XML strings for list queries in one of two ways. An instance made from an item
 * id yields a recursive query that matches one item by ID. An instance made from a CamlModel
 * yields a view built from the model's query and optional view XML, with a row limit from app
 * settings. Each constructor sets only its own field, so use the method that matches the
 * constructor.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Filters;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.CamlQuery.Common;
using Query = zenririx.SPApps.Common.CamlQuery.CAML.Query;
using View = zenririx.SPApps.Common.CamlQuery.CAML.View;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    /// <summary>
    /// CAMlProvider Class to Handle CAML and Query Generation
    /// </summary>
    public class CAMLProvider
    {
        /// <summary>
        /// Null when the instance was built from an item id, so GetMultipleConfigCamlXml would
        /// throw at GetModel().Query.
        /// </summary>
        private readonly CamlModel model;
        /// <summary>
        /// Stays 0 when the instance was built from a model, so the single-item query would then
        /// match ID 0.
        /// </summary>
        private readonly int itemId;
        /// <summary>
        /// CAML Provider accepting CAML Model
        /// </summary>
        /// <param name="model"></param>
        public CAMLProvider(CamlModel model)
        {
            this.model = model;
        }
        /// <summary>
        /// CAML Provider accepting itemId
        /// </summary>
        /// <param name="itemId"></param>
        public CAMLProvider(int itemId)
        {
            this.itemId = itemId;
        }

        /// <summary>
        /// Getters for Camlmodel
        /// </summary>
        /// <returns></returns>
        private CamlModel GetModel()
        {
            return model;
        }

        /// <summary>
        /// Get the ItemId
        /// </summary>
        /// <returns></returns>
        private int GetItemId()
        {
            return itemId;
        }


        /// <summary>
        /// Get Single Config CAML XML
        /// </summary>
        /// <returns></returns>
        public string GetSingleConfigCamlXml()
        {
            // RecursiveAll scope searches items in subfolders as well; for itemId 42 the filter
            // compares the ID field with the Number value "42".
            View view = new View
            {
                Scope = "RecursiveAll",
                Query = new Query
                {
                    OrderBy = new OrderBy(),
                    Where = new WhereFilter
                    {
                        FilterElement = new EqualFilter
                        {
                            FieldRef = new FieldRef { Name = "ID" },
                            Value = new ExpectedValue
                            {
                                Value = $@"{GetItemId()}",
                                Type = "Number"
                            }
                        }
                    }

                }
            };
            return view.GetCAML();
        }
        /// <summary>
        /// Get Multiple Config CAML XML
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public string GetMultipleConfigCamlXml(ClientContext context)
        {
            // An empty or null model query starts from a blank View instead of being parsed.
            View view = string.IsNullOrEmpty(GetModel().Query) ? new View() : View.GetFromCaml(GetModel().Query);
            if (!string.IsNullOrEmpty(GetModel().ViewXml))
            {
                View replaceView = View.GetFromCaml(GetModel().ViewXml);
                // The names are read from the query view before the merge, so the result keeps the
                // query's field list and not the ViewXml's.
                List<string> viewFieldsNames = GetViewFieldsNames(view);

                replaceView.Merge(view);
                // Fields left by the merge are discarded; if the query had no view fields, the
                // result has an empty field list.
                replaceView.ViewFields = new List<FieldRef>();

                foreach (string fName in viewFieldsNames)
                {
                    replaceView.ViewFields.Add(new FieldRef { Name = fName });
                }

                view = replaceView;
            }

            // Reads the RowLimit key from app settings; if the key is missing this is null.
            view.RowLimit = ConfigurationManager.AppSettings["RowLimit"];
            view.NormalizeEx(context);

            return view.GetCAML();
        }
        /// <summary>
        /// Get View Fields Names
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        private List<string> GetViewFieldsNames(View view)
        {
            List<string> viewFieldNames = new List<string>();
            List<FieldRef> viewFields = view.ViewFields;
            // A null or empty field list gives an empty list, never null.
            if (viewFields != null && viewFields.Count > 0)
            {
                viewFieldNames = viewFields.Select(f => f.Name).ToList();
            }
            return viewFieldNames;
        }
    }
}
