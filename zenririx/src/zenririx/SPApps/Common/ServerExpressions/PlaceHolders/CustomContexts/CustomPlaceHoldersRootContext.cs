using zenririx.Common.ServiceData.Calculations.CalculatedExpression;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts
{
    /// <summary>
    /// Root context for not common but manual placeholders
    /// [[Context.PlaceHolderName]] or [[Context1.Context2.PlaceHolderName]]
    /// </summary>
    [PlaceHolderContextDefinition("Context Objects", Group = PlaceholderGroup.CustomPlaceholders1, SortOrder = 50)]
    public class CustomPlaceHoldersRootContext : PlaceHolderContext
    {
        /// <summary>
        /// Parent of all manual contexts; it holds no values itself and only groups children under
        /// "Context Objects".
        /// </summary>
        public CustomPlaceHoldersRootContext() { }
    }
}
