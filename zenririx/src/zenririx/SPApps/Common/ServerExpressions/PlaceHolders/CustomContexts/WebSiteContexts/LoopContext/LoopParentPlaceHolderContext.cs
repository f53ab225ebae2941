/*
 * Resolves keys that start with [[@Loop.Parent by stepping out one loop per Parent segment and
 * delegating to the placeholder found there. PrepareData splits the key, picks an inner
 * placeholder for the segment after its own Parent, and prepares it with the parent loop's
 * context, data source and provider. Evaluate runs that inner placeholder against the parent data
 * source and copies its Value. PrepareData must therefore run before Evaluate, because Evaluate
 * relies on the inner placeholder it creates.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext
{
    [PlaceHolderContextDefinition("Parent Loop", Key = "[[@Loop.Parent", KeyStartWith = true, Group = PlaceholderGroup.ContextLevel)]
    public class LoopParentPlaceHolderContext : PlaceHolderContext
    {
        /// <summary>
        /// Position, in the dot-split key, of the Parent segment this instance handles. Each nested
        /// Parent instance is created with the next position.
        /// </summary>
        int nestedIndex = 1;
        PlaceHolderContext placeHolder;
        public LoopParentPlaceHolderContext() : base()
        {
            LoopCount(1);
        }
        public LoopParentPlaceHolderContext(int nestedIndex = 1) : base()
        {
            LoopCount(nestedIndex);
        }

        private int LoopCount()
        {
            return this.nestedIndex;
        }

        private void LoopCount(int value)
        {
            this.nestedIndex = value;
        }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            bool retVal = base.PrepareData(context, dataSource, placeHoldersProvider);
            string[] items = Key.TrimEnd(']').Split('.');
            if (items.Length > nestedIndex)
            {
                LoopParentExpressionContextData loopData = dataSource.LoopParentExpressionContextData;
                if (loopData == null)
                    throw new Exception("Invalid parent context used in loop");

                // The segment after this instance's Parent decides the target. With
                // Parent.Parent.Count, the first instance creates a second one at index 2, and
                // that one reads "Count" from items[3].
                string curKey = items[nestedIndex + 1];
                switch (curKey)
                {
                    case "Parent":
                        // The nested instance keeps the full key and is prepared with the parent's
                        // data source, so each Parent segment moves one loop further out.
                        placeHolder = new LoopParentPlaceHolderContext(nestedIndex + 1) { Key = Key };
                        break;
                    case "CurrentIndex":
                        placeHolder = new LoopCurrentIndexPlaceHolderContext();
                        break;
                    case "Count":
                        placeHolder = new LoopCountPlaceHolderContext();
                        break;
                    default:
                        // Any other segment hands the rest of the key to the parent provider's
                        // factory. For example, Parent.Fields.Title passes on "Fields.Title".
                        placeHolder = loopData.PlaceHoldersProvider.PlaceHoldersFactory.CreatePlaceHolder(string.Join(".", items.Skip(nestedIndex + 1)));
                        break;
                }
                // The inner placeholder is prepared with the outer loop's context, data source and
                // provider, not with the ones passed in here.
                retVal = placeHolder.PrepareData(loopData.Context, loopData.DataSource, loopData.PlaceHoldersProvider);
            }
            else
            {
                throw new Exception($"Invalid parent Key[{Key}]");
            }
            return retVal;
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // Evaluates against the data source one level out, which matches the level the inner
            // placeholder was prepared for.
            placeHolder.Evaluate(dataSource.LoopParentExpressionContextData.DataSource);
            this.Value = placeHolder.Value;
        }
    }
}
