/*
 * Evaluates the item property placeholders Id, EditFormUrl and DisplayFormUrl for the item in the
 * data source. Id comes straight from the data source. The two form URLs need the current list, so
 * PrepareData asks the list placeholder helper to load it, and Evaluate builds the URL from the
 * list's default form and appends the item id.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts
{
    /// <summary>
    /// PlaceHolders for item properties in each list
    /// [[Item.Id]]
    /// [[Item.EditFormUrl]]
    /// [[Item.DisplayFormUrl]]
    /// </summary>
    [PlaceHolderContextDefinition("Id", Key = "[[@Item.Id]]", ParentContext = typeof(ItemPlaceHolderContext))]
    [PlaceHolderContextDefinition("EditFormUrl", Key = "[[@Item.EditFormUrl]]", ParentContext = typeof(ItemPlaceHolderContext))]
    [PlaceHolderContextDefinition("DisplayFormUrl", Key = "[[@Item.DisplayFormUrl]]", ParentContext = typeof(ItemPlaceHolderContext))]
    public class ItemPropertiesPlaceHolders : PlaceHolderContext
    {
        public ItemPropertiesPlaceHolders() { }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            // Only the form URL keys need list data. For Id this returns false; for a form URL key
            // it returns what EnsureLoadCurrentList reports.
            return (this.Key == "[[@Item.EditFormUrl]]" || this.Key == "[[@Item.DisplayFormUrl]]")
                && ListPropertiesPlaceHolders.EnsureLoadCurrentList(context, dataSource);
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // The last dot-separated part picks the property, for example "Id" for
            // "[[@Item.Id]]" (without the closing brackets).
            string key = this.Key.TrimEnd(']').Split('.').Last();
            switch (key)
            {
                case "Id":
                    {
                        // Id needs no server data and is read directly from the data source.
                        this.Value = dataSource.ItemId;
                        break;
                    }
                case "DisplayFormUrl":
                case "EditFormUrl":
                    {
                        List currList = ListPropertiesPlaceHolders.GetCurrentListData(dataSource);
                        // One branch serves both form keys, choosing the list's default display or
                        // edit form URL by key.
                        this.Value = this.GetListFormUrl(key == "DisplayFormUrl" ? currList.DefaultDisplayFormUrl : currList.DefaultEditFormUrl, dataSource.ItemId, dataSource);
                        break;
                    }
                // Any other key leaves Value unchanged.
                default:
                    break;
            }
        }

        private string GetListFormUrl(string listFormWithDispTmpl, int itemId, ExpressionDataSource dataSource)
        {
            string result = string.Empty;

            // When the data source's item id is zero or less, the result stays empty because there
            // is no item to link to.
            if (0 < dataSource.ItemId)
            {
                string dispTmplPart = ListPropertiesPlaceHolders.GetListFormUrl(listFormWithDispTmpl, dataSource);
                if (!string.IsNullOrEmpty(dispTmplPart))
                {
                    // The id is appended with & when the form URL already has a query string, and
                    // with ? otherwise. For example, ".../DispForm.aspx" with id 7 gives
                    // ".../DispForm.aspx?ID=7".
                    string dispTmplParam = !string.IsNullOrEmpty(dispTmplPart) && -1 != dispTmplPart.IndexOf("?") ? "&" : "?";

                    result = $"{dispTmplPart}{dispTmplParam}ID={itemId}";
                }
            }

            return result;
        }
    }
}
