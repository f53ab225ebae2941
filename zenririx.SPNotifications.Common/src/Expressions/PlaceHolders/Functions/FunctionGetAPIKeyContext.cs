/*
 * Expression function that returns the stored API key for the API type named by its only argument.
 * The key is masked so the full secret is never returned. The lookup goes through the base class
 * selector, which is scoped to tenant and web URL. A private overload turns a missing entry into
 * an empty string before masking, and an empty key masks to an empty result.
 */
namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions
{
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
    using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.RelatedEntities;
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.RelatedEntities.SPList;

    using zenririx.SPApps.Common.ServerExpressions;
    using zenririx.SPNotifications.DataAccess.Entities._3rdPartyAPI;
    using zenririx.SPNotifications.DataAccess.Models;
    using zenririx.SPNotifications.DataAccess.Repositories._3rdPartyAPI;

    /// <summary>
    /// Gets the stored API key of an API type
    /// </summary>
    [PlaceHolderContextDefinition("GetApiKey('apitype')", Key = "[[@Functions.GetApiKey('apitype')]]",
        ParentContext = typeof(FunctionsPlaceHolderContext),
        AcceleratorsToUseIn = ExpressionAcceleratorType.NodeJS | ExpressionAcceleratorType.CSharp)]
    public class FunctionGetAPIKeyContext : FunctionBaseAPIKeyContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionGetAPIKeyContext"/> class.
        /// </summary>
        public FunctionGetAPIKeyContext()
        {
        }

        /// <summary>
        /// Keys shorter than 10 characters are replaced entirely by hidden span markers. Keys of 10
        /// or more characters show ten dots followed by their last five characters.
        /// </summary>
        private string HideKey(string key)
        {
            string hideKey = string.Empty;
            if (key.Length < 10)
            {
                // Joining an array of key.Length nulls yields key.Length minus one separators. A
                // 3-character key gives two span markers, and an empty key gives an empty string.
                hideKey = string.Join("<span class='hide'></span>", new string[key.Length]);
            }
            else
            {
                // For example, the 12-character key "ABCDEFGHIJKL" becomes "●●●●●●●●●●HIJKL".
                hideKey = string.Join(string.Empty, new string[] { "●●●●●●●●●●" ,key.Substring(key.Length - 5) });
            }

            return hideKey;
        }

        /// <summary>
        /// The stored key of the API type named by the first argument, hidden but for its end.
        /// </summary>
        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            return this.HideKey(this.GetAPIKeyEntry(dataSource, evaluatedArguments[0] as string));
        }

        /// <summary>
        /// This overload differs from the base method by its parameters. The call with a selector
        /// inside it resolves to the base repository lookup. When no entry exists it returns
        /// string.Empty, so HideKey never receives null from that case.
        /// </summary>
        private string GetAPIKeyEntry(ExpressionDataSource dataSource, string appType)
        {
            string keyEntry = string.Empty;
            ThirdPartyAPIKeySelector apiKeyIdentificator = this.BuildAPIKeyIdentificator(dataSource, appType);
            ThirdPartyAPIKey apiKeyEntry = this.GetAPIKeyEntry(apiKeyIdentificator);
            if (apiKeyEntry != null)
            {
                keyEntry = apiKeyEntry.APIKey;
            }

            return keyEntry;
        }
    }
}
