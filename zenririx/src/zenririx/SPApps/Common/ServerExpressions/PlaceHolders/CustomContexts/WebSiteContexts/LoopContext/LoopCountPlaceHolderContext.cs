/*
 * Supplies the [[@Loop.Count]] placeholder. PrepareData refuses to run when the data source has no
 * parent loop data. Evaluate then copies the data source's item count into Value.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using System;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext
{
    [PlaceHolderContextDefinition("Loop iterations count", Key = "[[@Loop.Count]]", Group = PlaceholderGroup.ContextLevel)]
    public class LoopCountPlaceHolderContext : PlaceHolderContext
    {
        public LoopCountPlaceHolderContext() { }

        public LoopCountPlaceHolderContext(string key) : base(key) { }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            bool retVal = base.PrepareData(context, dataSource, placeHoldersProvider);
            // The parent loop data on the data source is what marks an evaluation as nested in a
            // loop. Without it there is no count to read, so preparation throws before evaluation.
            if (dataSource.LoopParentExpressionContextData == null)
                throw new Exception($"{nameof(LoopCurrentIndexPlaceHolderContext)} may only be used inside a Loop");

            return retVal;
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // Reads the count straight from the data source given to Evaluate, not from any value
            // stored during PrepareData.
            Value = dataSource.ItemsCount;
        }
    }
}
