/*
 * Declares the Functions placeholder context under the custom placeholders root. It is usable in
 * every accelerator type except list validation and adds no behaviour of its own.
 */
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions
{
    /// <summary>
    /// Root context for Functions
    /// </summary>
    [PlaceHolderContextDefinition("Functions",
        ParentContext = typeof(CustomPlaceHoldersRootContext),
        AcceleratorsToUseIn = ExpressionAcceleratorType.All & ~ExpressionAcceleratorType.ListValidation)]
    public class FunctionsPlaceHolderContext : PlaceHolderContext
    {
        public FunctionsPlaceHolderContext() { }

    }
}
