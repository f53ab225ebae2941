/*
 * Builds CAML view XML for SharePoint list queries in one of two ways. Built from an item ID, the
 * provider yields a recursive view that matches that one ID. Built from a CamlModel, it parses the
 * model's query and view XML, merges them, applies a row limit from configuration and normalizes
 * the view against a client context. Each constructor sets only one field, so the method meant for
 * the other constructor sees a null model or an item ID of 0.
 */
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.SharePoint.Client;
using View = zenririx.SPApps.Common.CamlQuery.CAML.View;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    public class CAMLProvider
    {
        private readonly CamlModel _model;
        private readonly int _itemId;

        public CAMLProvider(CamlModel model)
        {
            _model = model;
        }

        public CAMLProvider(int itemId)
        {
            _itemId = itemId;
        }

        private CamlModel GetModel()
        {
            return _model;
        }

        private int GetItemId()
        {
            return _itemId;
        }

        public string GetSingleConfigCamlXml()
        {
            // RecursiveAll also includes items in subfolders. For item ID 7, the Where clause
            // compares the ID field to 7 with type Number.
            var view = new View
            {
                Scope = "RecursiveAll",
                Query = new Query()
                {
                    OrderBy = new OrderBy(),
                    Where = new WhereFilter
                    {
                        FilterElement = new EqualFilter
                        {
                            FieldRef = new FieldRef()
                            {
                                Name = "ID"
                            },
                            Value = new ExpectedValue()
                            {
                                Value = $"{GetItemId()}",
                                Type = "Number"
                            }
                        }
                    }
                }
            };

            return view.GetCAML();
        }

        public string GetMultipleConfigCamlXml(ClientContext context)
        {
            // A null or empty Query starts from a blank view, so only the view XML and the row
            // limit shape the result.
            var viewFromQuery = string.IsNullOrEmpty(GetModel().Query)
                ? new View()
                : View.GetFromCaml(GetModel().Query);

            // The view XML becomes the base view, and the query view is merged into it. Its view
            // fields are then replaced by the field names read from the query before the merge.
            // Any fields listed only in the view XML are dropped, and a query without fields
            // leaves an empty field list.
            if (!string.IsNullOrEmpty(GetModel().ViewXml))
            {
                var viewProperties = View.GetFromCaml(GetModel().ViewXml);
                var fieldNamesForDocxGeneratorExtraction = GetFields(viewFromQuery);

                viewProperties.Merge(viewFromQuery);
                viewProperties.ViewFields = new List<FieldRef>();

                foreach (var field in fieldNamesForDocxGeneratorExtraction)
                {
                    viewProperties.ViewFields.Add(new FieldRef()
                    {
                        Name = field
                    });
                }

                viewFromQuery = viewProperties;
            }

            // The row limit comes from the SPMaxListItems app setting; a missing key gives null.
            viewFromQuery.RowLimit = ConfigurationManager.AppSettings["SPMaxListItems"];
            viewFromQuery.NormalizeEx(context);

            return viewFromQuery.GetCAML();
        }

        /// <summary>
        /// Returns the view's field names in their original order, or an empty list when ViewFields
        /// is null or empty.
        /// </summary>
        private List<string> GetFields(View viewFromQuery)
        {
            var fieldNames = new List<string>();
            var viewFields = viewFromQuery.ViewFields;
            if (viewFields != null && viewFields.Count > 0)
            {
                fieldNames = viewFields.Select(field => field.Name).ToList();
            }

            return fieldNames;
        }
    }
}
