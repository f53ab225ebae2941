using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// The item of the single-item mode (written from its caller): the item whose id the Data.ItemID
    /// setting gives, else the first item the Data.Query / Data.View settings select.
    /// </summary>
    public partial class ExcelFileGenerator
    {
        private async Task<ListItem> GetFirstListItemInViewAsync(List list)
        {
            string itemIdValue = evaluatedValues.TryGetValue(Consts.ItemID, out var itemIdResult) ? itemIdResult.EvaluationResult?.ToString() : null;
            string xml;
            if (int.TryParse(itemIdValue, out int itemId) && itemId > 0)
            {
                xml = new CAMLProvider(itemId).GetSingleConfigCamlXml();
            }
            else
            {
                var viewIdentifier = evaluatedValues[Consts.ViewIdentifier].EvaluationResult?.ToString();
                xml = new CAMLProvider(new CamlModel
                {
                    Query = evaluatedValues[Consts.CamlQuery].EvaluationResult?.ToString(),
                    ViewXml = string.IsNullOrEmpty(viewIdentifier) ? string.Empty : await GetViewXmlAsync(list, viewIdentifier)
                }).GetMultipleConfigCamlXml(context);
            }

            var items = list.GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = xml });
            context.Load(items);
            await context.ExecuteQueryRetryAsync();

            var item = items.ToList().FirstOrDefault();
            if (item == null)
            {
                throw new System.Exception("No list item found for the Excel data source.");
            }

            return item;
        }
    }

    /// <summary>
    /// A data-list field as the placeholders of the Excel template describe it.
    /// </summary>
    internal static class FieldsInitializer
    {
        public static FieldInfo GetField(Field field) => FieldsInfoProvider.CreateFromSPField(field);
    }

    internal static class LoopDataForExcel
    {
        /// <summary>Adds a batch of loaded items to the loop's items.</summary>
        public static void SaveListItemCollection(this LoopData loopData, ListItemCollection items)
        {
            loopData.LoopListItems.AddRange(items.ToList());
        }
    }
}
