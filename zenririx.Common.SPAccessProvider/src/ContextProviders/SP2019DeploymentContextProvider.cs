using System;
using System.Configuration;
using System.Linq.Expressions;
using System.Net;
using Microsoft.SharePoint.Client;

namespace zenririx.Common.SPAccessProvider.ContextProviders
{
    /// <summary>
    /// Provider to support credential based authentication using client context object
    /// </summary>
    public class SP2019DeploymentContextProvider : IContextProvider
    {
        private readonly string webUrl;

        /// <summary>
        /// Provider constructor
        /// </summary>
        /// <param name="webUrl">solution url</param>
        public SP2019DeploymentContextProvider(string webUrl)
        {
            this.webUrl = webUrl;
        }

        /// <summary>
        /// Solution web url.
        /// </summary>
        public string WebUrl
        {
            get { return this.webUrl; }
        }
        /// <summary>
        /// Returns client context object which will be used to call SharePoint api calls.
        /// </summary>
        /// <returns> Client context.</returns>
        public ClientContext GetContext()
        {
            // SP2019 Configuration
            var spCredentials = GetSP2019Credentials();

            var context = new ClientContext(this.WebUrl);
            context.Credentials = spCredentials;
            // Runs before every request this context sends, so the configured credentials are used
            // instead of the process identity, and every request carries the verbose JSON content
            // type.
            context.ExecutingWebRequest += (sender, e) =>
            {
                e.WebRequestExecutor.WebRequest.UseDefaultCredentials = false;
                e.WebRequestExecutor.RequestHeaders["Content-Type"] = "application/json;odata=verbose";
            };
            return context;
        }

        /// <summary>
        /// Returns SP.UseDefaultCredentials: true when it is true, missing or unparsable, and false
        /// only when it parses as false.
        /// </summary>
        public static bool UseDefaultCredentials
        {
            get
            {
                bool useDefaultCredentials = true;
                if (bool.TryParse(ConfigurationManager.AppSettings["SP.UseDefaultCredentials"], out var tempUseDefaultCredentials))
                {
                    useDefaultCredentials = tempUseDefaultCredentials;
                }
                return useDefaultCredentials;
            }
        }

        public static ICredentials GetSP2019Credentials()
        {
            ICredentials result = null;

            // True here means the config flag was not set to false, so the process identity's
            // network credentials are used.
            if (UseDefaultCredentials)
                result = CredentialCache.DefaultNetworkCredentials;
            else
            {
                var domainUser = ConfigurationManager.AppSettings["SP.Username"];
                var userPwd = ConfigurationManager.AppSettings["SP.Password"];
                // Expects exactly one backslash, as in "CONTOSO\svc"; "svc" or "a\b\c" throws. A
                // missing SP.Username throws a NullReferenceException here instead.
                var userAndDomain = domainUser.Split('\\');
                if (userAndDomain.Length != 2)
                    throw new InvalidOperationException("SP.Username appsetting value is not in domain\\user format. Update configuration file and try again.");

                result = new NetworkCredential(userAndDomain[1], userPwd, userAndDomain[0]);
            }

            return result;
        }

        /// <summary>
        /// Returns true if the current user can be loaded with the configured credentials.
        /// </summary>
        /// <returns></returns>
        public bool IsTrusted()
        {
            try
            {
                using (var context = this.GetContext())
                {
                    // load few properties
                    var user = context.Web.CurrentUser;
                    context.Load(user, u => u.Title);
                    // Only the user's title is loaded; one successful round trip is enough to show
                    // the credentials are accepted.
                    context.ExecuteQueryRetry();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
