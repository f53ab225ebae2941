/*
 * Supplies the [[@Loop.CurrentIndex]] placeholder. PrepareData throws unless the data source
 * carries parent loop data. Evaluate copies the data source's ItemIndex into Value.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using System;
using System.Text.RegularExpressions;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext
{
    [PlaceHolderContextDefinition("Loop current index", Key = "[[@Loop.CurrentIndex]]", Group = PlaceholderGroup.ContextLevel)]
    public class LoopCurrentIndexPlaceHolderContext : PlaceHolderContext
    {
        public LoopCurrentIndexPlaceHolderContext() { }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            bool retVal = base.PrepareData(context, dataSource, placeHoldersProvider);
            // Same guard as the count placeholder: a data source without
            // LoopParentExpressionContextData is not inside a loop.
            if (dataSource.LoopParentExpressionContextData == null)
                throw new Exception($"{nameof(LoopCurrentIndexPlaceHolderContext)} may only be used inside a Loop");

            return retVal;
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // The index comes from the data source passed to Evaluate, so each item's evaluation
            // can see its own position.
            Value = dataSource.ItemIndex;
        }
    }
}
