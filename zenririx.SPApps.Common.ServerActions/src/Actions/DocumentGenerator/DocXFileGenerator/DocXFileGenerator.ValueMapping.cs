using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;

namespace zenririx.SPApps.Common.ServerActions.Actions.DocumentGenerator.DocXFileGenerator
{
    // Written from the callers in the other half of the class: the single item mapping and the view lookup.
    public partial class DocXFileGenerator
    {
        /// <summary>
        /// The item Data.ItemID of the data list (Data.ListUrl), loaded with its content type name, gives the
        /// values of the template's tags.
        /// </summary>
        private async Task<DocXEvaluationResultMapping> ProcessValueMappingForSingleItem(List<ScopeData> scopesData)
        {
            var list = await GetListAsync();

            var itemIdText = _evaluatedValues[Constants.ITEM_ID].EvaluationResult?.ToString();
            if (!int.TryParse(itemIdText, out int itemId))
            {
                throw new Exception("The item id '" + itemIdText + "' of the document data is not a number.");
            }

            var item = list.GetItemById(itemId);
            _clientContext.Load(item);
            _clientContext.Load(item.ContentType, c => c.Name);
            await _clientContext.ExecuteQueryRetryAsync();

            SetContentTypeName(item);

            return await EvaluateMappingForListItemCollection(list, item, scopesData, null);
        }

        /// <summary>
        /// The schema (ListViewXml) of the list's view named by its title, its id, or the end of its URL; empty
        /// when the list has no such view.
        /// </summary>
        private async Task<string> GetCamlViewAsync(List list, string viewLocation)
        {
            _clientContext.Load(list.Views);
            await _clientContext.ExecuteQueryRetryAsync();

            View view;
            if (Guid.TryParse(viewLocation, out Guid viewId))
            {
                view = list.Views.FirstOrDefault(v => v.Id == viewId);
            }
            else
            {
                view = list.Views.FirstOrDefault(v => string.Equals(v.Title, viewLocation, StringComparison.OrdinalIgnoreCase))
                    ?? list.Views.FirstOrDefault(v => v.ServerRelativeUrl != null && v.ServerRelativeUrl.EndsWith(viewLocation, StringComparison.OrdinalIgnoreCase));
            }

            if (view == null)
            {
                return string.Empty;
            }

            _clientContext.Load(view, v => v.ListViewXml);
            await _clientContext.ExecuteQueryRetryAsync();
            return view.ListViewXml;
        }
    }
}
