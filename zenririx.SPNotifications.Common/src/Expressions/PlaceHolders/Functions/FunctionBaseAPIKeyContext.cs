/*
 * Shared base for expression functions that read or store third-party API keys. Keys are scoped by
 * the tenant and web URL of the expression's data source plus an API type name. Subclasses build a
 * selector from these, then fetch or store the key through the static repository.
 * EvaluateClientSideFunction runs a subclass's EvaluateFunction directly on already evaluated
 * arguments.
 */
namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions
{
    using zenririx.SPApps.Common.ServerExpressions;
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
    using zenririx.SPNotifications.DataAccess.Models;
    using zenririx.SPNotifications.DataAccess.Entities._3rdPartyAPI;
    using zenririx.SPNotifications.DataAccess.Repositories._3rdPartyAPI;

    /// <summary>
    /// The base API key function context.
    /// </summary>
    public abstract class FunctionBaseAPIKeyContext : FunctionV2PlaceHolderContext
    {
        /// <summary>
        /// Set by the caller before evaluation. SetSecretKey passes it to the repository as the
        /// user who stored the key.
        /// </summary>
        private string userId;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionBaseAPIKeyContext"/> class.
        /// </summary>
        protected FunctionBaseAPIKeyContext()
        {
        }

        public string UserId
        {
            set
            {
                this.userId = value;
            }

            get
            {
                return this.userId;
            }
        }

        /// <summary>
        /// Copies TenantId and WebUrl from the data source and takes the API type from the caller.
        /// Two sites in one tenant therefore get separate keys.
        /// </summary>
        protected ThirdPartyAPIKeySelector BuildAPIKeyIdentificator(ExpressionDataSource dataSource, string appType)
        {
            ThirdPartyAPIKeySelector apiKeyIdentificator = new ThirdPartyAPIKeySelector()
            {
                TenantId = dataSource.TenantId,
                SiteUrl = dataSource.WebUrl,
                ApiType = appType
            };

            return apiKeyIdentificator;
        }

        protected ThirdPartyAPIKey GetAPIKeyEntry(ThirdPartyAPIKeySelector appKeyId)
        {
            ThirdPartyAPIKey apiKeyEntry = ThirdPartyAPIKeysRepository.GetApiKey(appKeyId);

            return apiKeyEntry;
        }

        /// <summary>
        /// The result replaces Value, so a later read of Value sees the function's output.
        /// </summary>
        public void EvaluateClientSideFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            this.Value = this.EvaluateFunction(dataSource, evaluatedArguments);
        }
    }
}
