using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders
{
    // Written from its caller (LoadData): the loop data of a loop whose list is named by its parameters.
    public partial class LoopListManager
    {
        /// <summary>
        /// Loads the loop's list (by URL, title or id) with its fields, and gives it the placeholders of its fields
        /// and its relation to the current item's list (LoopListInfo). Its items are loaded by LoadData.
        /// </summary>
        private LoopData NewLoopData()
        {
            var identifier = LoopParameters_().ListIdentifier;
            if (string.IsNullOrEmpty(identifier) && this.DataSource_().LoopData != null)
            {
                // No list named: the loop runs over the list of the enclosing loop data, with the other parameters.
                var current = this.DataSource_().LoopData;
                return new LoopData
                {
                    LoopList = current.LoopList,
                    LoopListFields = current.LoopListFields,
                    LoopListInfo = new LoopListInfo { LoopListType = LoopListType.List },
                    PlaceHoldersContextsProvider = current.PlaceHoldersContextsProvider,
                    ColumnDataRetriversProvider = new ColumnDataRetriversProvider()
                };
            }

            List list = this.ListDataProvider_().LoadByIdOrTitle(identifier, l => l.Id, l => l.Fields);
            var fields = this.FieldsManager_().PrepareFields(list.Fields.ToList());
            var placeHoldersFactory = new FieldsPlaceHoldersFactory(fields.ToDictionary(f => f.InternalName, FieldsInfoProvider.CreateFromSPField));
            return new LoopData
            {
                LoopList = list,
                LoopListFields = fields,
                LoopListInfo = this.GetLoopListInfo_(list),
                PlaceHoldersContextsProvider = new PlaceHoldersContextsProvider(placeHoldersFactory, ExpressionAcceleratorType.DocumentGeneration),
                ColumnDataRetriversProvider = new ColumnDataRetriversProvider()
            };
        }
    }
}
