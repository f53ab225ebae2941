/*
 * Stores and finds third-party API keys by tenant, site URL and API type. The static AddApiKey and
 * GetApiKey each open their own NotificationsContext, run the private Add or Get through a
 * repository bound to that context, and dispose it before returning the entity. Get first looks
 * for an exact match on the slash-trimmed URL. If that finds nothing, it runs a raw SQL query that
 * treats each stored WebUrlSelector as a LIKE pattern. Both steps take the row with the highest
 * Id.
 */
using zenririx.SPNotifications.DataAccess.Entities._3rdPartyAPI;
using zenririx.SPNotifications.DataAccess.Models;
using System;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories._3rdPartyAPI
{
    public class ThirdPartyAPIKeysRepository : GenericRepository<ThirdPartyAPIKey>
    {
        public ThirdPartyAPIKeysRepository(NotificationsContext context)
            : base(context)
        { }


        /// <summary>
        /// The key is saved before the method returns. The SiteUrl is stored exactly as given,
        /// without the trailing-slash trim that Get applies.
        /// </summary>
        public static ThirdPartyAPIKey AddApiKey(ThirdPartyAPIKeySelector apiKeyIdentificator, string secretKey, string creator)
        {
            ThirdPartyAPIKey apiKey = null;

            using (var context = new NotificationsContext(chainConnectionNecessary: true))
            {
                var apiKeyRepository = new ThirdPartyAPIKeysRepository(context);
                apiKey = apiKeyRepository.Add(apiKeyIdentificator, secretKey, creator);
                context.SaveChanges();
            }

            return apiKey;
        }

        public static ThirdPartyAPIKey GetApiKey(ThirdPartyAPIKeySelector apiKeyIdentificator)
        {
            ThirdPartyAPIKey apiKeyResult = null;

            using (var context = new NotificationsContext(chainConnectionNecessary: true))
            {
                var apiKeyRepository = new ThirdPartyAPIKeysRepository(context);
                apiKeyResult = apiKeyRepository.Get(apiKeyIdentificator);
            }

            return apiKeyResult;
        }

        private ThirdPartyAPIKey Get(ThirdPartyAPIKeySelector apiKeyIdentificator)
        {
            ThirdPartyAPIKey result = null;
            string siteUrl = NormalizeSiteUrl(apiKeyIdentificator.SiteUrl);

            // If the tenant is empty or the API type is null or empty, no query runs and the
            // method returns null.
            if ((Guid.Empty != apiKeyIdentificator.TenantId) && (!string.IsNullOrEmpty(apiKeyIdentificator.ApiType)))
            {
                // When several rows match exactly, the row with the highest Id is returned.
                result = dbSet.Where(row => (row.TenantId == apiKeyIdentificator.TenantId)
                                                && (row.WebUrlSelector == siteUrl)
                                                && (row.APIType == apiKeyIdentificator.ApiType))
                              .OrderByDescending(row => row.Id).FirstOrDefault();

                if (result == null)
                {
                    var parameterTenantId = new SqlParameter("@tenantIdParam", System.Data.SqlDbType.UniqueIdentifier) { Value = apiKeyIdentificator.TenantId };
                    // The fallback passes the untrimmed SiteUrl, so each pattern is tested against
                    // the URL exactly as the caller gave it.
                    var parameterWebUrl = new SqlParameter("@webUrlParam", System.Data.SqlDbType.NVarChar) { Value = apiKeyIdentificator.SiteUrl };
                    var parameterApiType = new SqlParameter("@apiTypeParam", System.Data.SqlDbType.NVarChar) { Value = apiKeyIdentificator.ApiType };

                    result = context.Database.SqlQuery<ThirdPartyAPIKey>(
                                "SELECT TOP 1 * " +
                                "FROM [dbo].[3rdPartyAPIKeys] " +
                                "WHERE (TenantId = @tenantIdParam) " +
                                    "AND (WebUrlSelector IS NOT NULL AND @webUrlParam LIKE WebUrlSelector ) " +
                                    "AND (APIType = @apiTypeParam) " +
                                "ORDER BY Id DESC",
                                    parameterTenantId, parameterWebUrl, parameterApiType).FirstOrDefault();
                }
            }

            return result;
        }

        /// <summary>
        /// Only queues the insert; the row is written when the caller calls SaveChanges.
        /// </summary>
        private ThirdPartyAPIKey Add(ThirdPartyAPIKeySelector apiKeyIdentificator, string secretKey, string creator)
        {
            var newApiKey = new ThirdPartyAPIKey()
            {
                APIKey = secretKey,
                APIType = apiKeyIdentificator.ApiType,
                TenantId = apiKeyIdentificator.TenantId,
                WebUrlSelector = apiKeyIdentificator.SiteUrl,
                Creator = creator,
            };

            this.Insert(newApiKey);

            return newApiKey;
        }

        private static string NormalizeSiteUrl(string siteUrl)
        {
            if(!string.IsNullOrEmpty(siteUrl))
            {
                siteUrl = siteUrl.TrimEnd('/');
            }
            
            return siteUrl;
        }

    }
}
