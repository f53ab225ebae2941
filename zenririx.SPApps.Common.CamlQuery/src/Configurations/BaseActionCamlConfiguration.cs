/*
 * Holds a CAML View built from a configuration model and prepares it for item queries. The
 * constructor picks or parses the view and fills in default Query, RowLimit and Scope. It then
 * replaces the view fields with the lookup column, the ID, GUID and owshiddenversion columns, and
 * the custom field. SetViewFields and GetXml keep those three columns present until the view is
 * rendered to CAML.
 */
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace zenririx.SPApps.Common.CamlQuery.Configurations
{
    public abstract class BaseActionCamlConfiguration
    {
        private readonly View _view;
        private bool _useBatchLoading = false;

        /// <summary>
        /// Columns added to every non-null ViewFields list; membership checks are case-sensitive,
        /// so "id" does not count as "ID".
        /// </summary>
        private readonly string[] _editorRequiredColumns = { "ID", "GUID", "owshiddenversion" };

        protected BaseActionCamlConfiguration(CamlConfigurationModel camlConfigurationModel)
        {
            // An explicit View takes precedence over the Caml text; with neither, an empty View is
            // used.
            _view = camlConfigurationModel.View != null
            ? camlConfigurationModel.View
            : string.IsNullOrEmpty(camlConfigurationModel.Caml)
            ? new View()
            : View.GetFromCaml(camlConfigurationModel.Caml);
            View.Query = View.Query ?? new Query();
            // Batch loading is on unless full CAML is supported and the view gives its own
            // RowLimit. When it is on, RowLimit is replaced by the BatchSize app setting, which is
            // null if that key is missing.
            UseBatchLoading = !camlConfigurationModel.SupportFullCAML || string.IsNullOrEmpty(View.RowLimit);
            View.RowLimit = UseBatchLoading ? ConfigurationManager.AppSettings["BatchSize"] : View.RowLimit;
            View.Scope = camlConfigurationModel.SupportFullCAML &&
            !string.IsNullOrEmpty(View.Scope) ? View.Scope : "Recursive";

            // Runs last and overwrites any ViewFields parsed from the Caml. Example: lookup
            // "Title" and field "Status" give Title, ID, GUID, owshiddenversion, Status.
            GenerateViewFields(camlConfigurationModel.FieldName, camlConfigurationModel.LookupName);
        }

        protected View View
        {
            get { return _view; }
        }

        public bool UseBatchLoading
        {
            get { return _useBatchLoading; }
            set { _useBatchLoading = value; }
        }

        private void GenerateViewFields(string fieldName, string lookupName)
        {
            if (!string.IsNullOrEmpty(lookupName))
            {
                View.ViewFields = new List<FieldRef>
                {
                    new FieldRef { Name = lookupName }
                };
            }
            else
            {
                View.ViewFields = new List<FieldRef>();
            }

            foreach (var colName in _editorRequiredColumns)
            {
                View.ViewFields.Add(new FieldRef
                {
                    Name = colName
                });
            }

            // add custom field if available.
            if (!string.IsNullOrEmpty(fieldName))
            {
                View.ViewFields.Add(new FieldRef
                {
                    Name = fieldName
                });
            }
        }

        /// <summary>
        /// Passing null clears ViewFields. A later GetXml then leaves the view fields unset.
        /// </summary>
        public void SetViewFields(string[] fieldNames)
        {
            if (fieldNames == null)
            {
                View.ViewFields = null;
            }
            else
            {
                View.ViewFields = View.ViewFields ?? new List<FieldRef>();
                View.ViewFields.Clear();
                EnsureEditorViewFields(ref fieldNames);
                View.ViewFields.AddRange(fieldNames.Select(s => new FieldRef()
                {
                    Name = s
                }));
            }
        }
        /// <summary>
        /// The three columns are re-added just before rendering, so editing ViewFields directly
        /// cannot drop them.
        /// </summary>
        public string GetXml()
        {
            EnsureEditorViewFields();
            return View.GetCAML();
        }

        private void EnsureEditorViewFields()
        {
            if (View.ViewFields == null)
            {
                return;
            }

            bool needUpdate = false;
            var fieldNames = View.ViewFields.Select(s => s.Name).ToList();

            foreach (var coll in _editorRequiredColumns)
            {
                if (!fieldNames.Contains(coll))
                {
                    fieldNames.Add(coll);
                    needUpdate = true;
                }
            }

            if (needUpdate)
            {
                // Rebuilding through SetViewFields replaces every FieldRef with a new one that
                // holds only Name, so Ascending and LookupId on existing entries are lost.
                SetViewFields(fieldNames.ToArray());
            }
        }

        /// <summary>
        /// Appends any missing columns to the end of the caller's array through ref; the array is
        /// left as is when all are present.
        /// </summary>
        protected virtual void EnsureEditorViewFields(ref string[] fieldNames)
        {
            bool needUpdate = false;
            var originalFieldSet = fieldNames.ToList();

            foreach (var coll in _editorRequiredColumns)
            {
                if (!fieldNames.Contains(coll))
                {
                    originalFieldSet.Add(coll);
                    needUpdate = true;
                }
            }

            if (needUpdate)
            {
                fieldNames = originalFieldSet.ToArray();
            }
        }
    }
}
