/*
 * Declares the "Item" placeholder context under the custom placeholders root, with no logic of its
 * own; its attribute limits it to the ViewXml, CamlQuery and PreRenderChanges accelerator types,
 * combined as flags.
 */
using zenririx.Common.ServiceData.Calculations;
using CalculatedExpression = zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts
{
    [PlaceHolderContextDefinition("Item", ParentContext = typeof(CustomPlaceHoldersRootContext), AcceleratorsToUseIn = CalculatedExpression.ExpressionAcceleratorType.ViewXml | CalculatedExpression.ExpressionAcceleratorType.CamlQuery | CalculatedExpression.ExpressionAcceleratorType.PreRenderChanges)]
    public class ItemPlaceHolderContext : PlaceHolderContext
    {
        public ItemPlaceHolderContext()
        {
        }
    }
}
