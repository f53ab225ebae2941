/*
 * Expression function that stores an API key. The first argument is the API type and the second is
 * the secret. The key is saved under the data source's tenant and web URL, and the context's
 * UserId is recorded with it. The attribute places it in the hidden placeholder group.
 */
namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions
{
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
    using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
    using zenririx.SPNotifications.DataAccess.Entities._3rdPartyAPI;
    using zenririx.SPNotifications.DataAccess.Models;
    using zenririx.SPNotifications.DataAccess.Repositories._3rdPartyAPI;

    using zenririx.SPApps.Common.ServerExpressions;

    /// <summary>
    /// Stores the API key of an API type
    /// </summary>
    [PlaceHolderContextDefinition("SetApiKey('apitype','secret_key')", Key = "[[@Functions.SetApiKey('apitype','secret_key')]]",
        ParentContext = typeof(FunctionsPlaceHolderContext),
        ClientSideFunctionName = "SetApiKey",
        AcceleratorsToUseIn = ExpressionAcceleratorType.NodeJS | ExpressionAcceleratorType.CSharp,
        Group = PlaceholderGroup.HIDDEN)]
    public class FunctionSetAPIKeyContext : FunctionBaseAPIKeyContext
    {
        public FunctionSetAPIKeyContext()
        {
        }

        /// <summary>
        /// Arguments are read by position with "as string", so a non-string value arrives as null.
        /// </summary>
        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            string appType = evaluatedArguments[0] as string;
            string appSecret = evaluatedArguments[1] as string;

            ThirdPartyAPIKeySelector apiKeyIdentificator = this.BuildAPIKeyIdentificator(dataSource, appType);

            return this.SetSecretKey(apiKeyIdentificator, appSecret);
        }

        /// <summary>
        /// This method returns true whenever AddApiKey returns normally. A failure in the
        /// repository reaches the caller only as an exception.
        /// </summary>
        public bool SetSecretKey(ThirdPartyAPIKeySelector apiKeyIdentificator, string secretKey)
        {
            ThirdPartyAPIKeysRepository.AddApiKey(apiKeyIdentificator, secretKey, this.UserId);

            return true;
        }
    }
}
