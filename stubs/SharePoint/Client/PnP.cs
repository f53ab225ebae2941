// Stand-in for the OfficeDevPnP.Core extension methods the project calls on client objects (ExecuteQueryRetry,
// EnsureProperty, EnsureFolderPath, GetFieldByInternalName, feature helpers, Clone, GetAccessToken,
// GetRequestDigestAsync), AuthenticationManager's app-only context, and for the client library's ExceptionHandlingScope and SharePointOnlineCredentials.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client.StandIn;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public static partial class ClientContextExtensions
    {
        /// <summary>
        /// No retry is made here: the call runs ExecuteQuery once and ignores retryCount, delay and
        /// userAgent, while PnP retries throttled requests after a growing delay.
        /// </summary>
        public static void ExecuteQueryRetry(this ClientRuntimeContext clientContext, int retryCount = 10, string userAgent = null) => clientContext.ExecuteQuery();
        public static void ExecuteQueryRetry(this ClientRuntimeContext clientContext, int retryCount, int delay, string userAgent = null) => clientContext.ExecuteQuery();
        public static Task ExecuteQueryRetryAsync(this ClientRuntimeContext clientContext, int retryCount = 10, string userAgent = null) => clientContext.ExecuteQueryAsync();

        /// <summary>A new context on another url with the same credentials and request handlers.</summary>
        public static ClientContext Clone(this ClientRuntimeContext clientContext, string siteUrl)
        {
            var clone = new ClientContext(siteUrl) { Credentials = clientContext.Credentials, RequestTimeout = clientContext.RequestTimeout };
            clone.Executing = clientContext.Executing;
            return clone;
        }

        /// <summary>The bearer token the context's request handlers put on a request (null when they put none).</summary>
        public static string GetAccessToken(this ClientRuntimeContext clientContext)
        {
            var auth = clientContext.FireExecutingWebRequest()["Authorization"];
            return string.IsNullOrEmpty(auth) ? null : auth.Replace("Bearer ", "");
        }

        /// <summary>Asks the site's _api/contextinfo for a form digest, with the context's token or credentials.</summary>
        public static async Task<string> GetRequestDigestAsync(this ClientContext context)
        {
            var token = context.GetAccessToken();
            using (var handler = new HttpClientHandler { Credentials = token == null ? context.Credentials : null })
            using (var http = new HttpClient(handler))
            {
                var request = new HttpRequestMessage(HttpMethod.Post, context.Web.Url + "/_api/contextinfo");
                request.Headers.Add("accept", "application/json;odata=verbose");
                if (token != null) request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                var response = await http.SendAsync(request).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                var json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                return (string)(json.SelectToken("d.GetContextWebInformation.FormDigestValue") ?? json.SelectToken("FormDigestValue"));
            }
        }
    }

    public static class ClientObjectExtensions
    {
        /// <summary>
        /// The selector is evaluated directly here, with no Load and no query, while PnP loads the
        /// property and runs ExecuteQueryRetry when it is not yet available.
        /// </summary>
        public static TResult EnsureProperty<T, TResult>(this T clientObject, Expression<Func<T, TResult>> propertySelector) where T : ClientObject
            => propertySelector.Compile()(clientObject);

        /// <summary>
        /// Only a Load is queued here, while PnP also executes the query before it returns, so the
        /// values are ready without a further ExecuteQuery.
        /// </summary>
        public static void EnsureProperties<T>(this T clientObject, params Expression<Func<T, object>>[] propertySelector) where T : ClientObject
            => clientObject.Context.Load(clientObject, propertySelector);
    }

    public static class WebExtensions
    {
        /// <summary>Creates the folders of a web-relative path that are missing, and returns the last.</summary>
        public static Folder EnsureFolderPath(this Web web, string webRelativeUrl, params Expression<Func<Folder, object>>[] expressions)
        {
            var url = web.ServerRelativeUrl.TrimEnd('/') + "/" + webRelativeUrl.Trim('/');
            var folder = Folder.Find(web.Ctx, web, url);
            if (!folder.Exists)
            {
                if (folder.List == null) throw new ServerException("List not found for folder path " + webRelativeUrl);
                folder.Ensure();
                web.Ctx.Dirty = true;
                SiteStore.Save(web.Ctx.SiteData);
            }
            return Folder.Find(web.Ctx, web, url);
        }

        public static void ActivateFeature(this Web web, Guid featureID, bool sandboxed = false, int pollingIntervalSeconds = 30) { web.Features.Add(featureID, true, FeatureDefinitionScope.None); web.Context.ExecuteQuery(); }
        public static void DeactivateFeature(this Web web, Guid featureID, int pollingIntervalSeconds = 30) { web.Features.Remove(featureID, true); web.Context.ExecuteQuery(); }
    }

    public static class SiteExtensions
    {
        /// <summary>
        /// Reads the root web's features here, while PnP checks the site collection's own features
        /// (site.Features).
        /// </summary>
        public static bool IsFeatureActive(this Site site, Guid featureID) => site.RootWeb.Data.Features.Contains(featureID);
        /// <summary>
        /// Activates the feature on the root web here, while PnP activates it in the site
        /// collection's feature collection; the same holds for DeactivateFeature below.
        /// </summary>
        public static void ActivateFeature(this Site site, Guid featureID, bool sandboxed = false, int pollingIntervalSeconds = 30) => site.RootWeb.ActivateFeature(featureID);
        public static void DeactivateFeature(this Site site, Guid featureID, int pollingIntervalSeconds = 30) => site.RootWeb.DeactivateFeature(featureID);
    }

    public static class FieldAndListExtensions
    {
        public static Field GetFieldByInternalName(this FieldCollection fields, string internalName)
            => fields.FirstOrDefault(f => string.Equals(f.InternalName, internalName, StringComparison.OrdinalIgnoreCase));

        public static List EnsureSiteAssetsLibrary(this ListCollection lists)
        {
            var web = lists.Web;
            var data = web.Data.Lists.FirstOrDefault(l => l.Url.EndsWith("/SiteAssets", StringComparison.OrdinalIgnoreCase));
            if (data == null)
            {
                data = new ListData { Title = "Site Assets", BaseTemplate = 101, Url = web.ServerRelativeUrl.TrimEnd('/') + "/SiteAssets" };
                web.Data.Lists.Add(data);
                SiteStore.Complete(web.Ctx.SiteData);
                web.Ctx.Dirty = true;
            }
            return new List(web.Ctx, web, () => data, data.Title);
        }
    }

    /// <summary>
    /// Groups the requests queued inside it: an error in them is caught at ExecuteQuery (HasException is set)
    /// instead of reaching the caller.
    /// </summary>
    public class ExceptionHandlingScope
    {
        readonly ClientRuntimeContext context;
        int scopeStart = -1;

        public ExceptionHandlingScope(ClientRuntimeContext context) { this.context = context; }

        public bool HasException { get; private set; }
        public string ErrorMessage { get; private set; }
        public int ServerErrorCode { get; private set; }
        public string ServerErrorTypeName { get; private set; }
        public string ServerErrorValue { get; private set; }
        public string ServerStackTrace { get; private set; }
        public bool Processed { get; private set; }

        /// <summary>
        /// Only StartScope exists here: the library's StartTry, StartCatch and StartFinally are
        /// absent, so every request queued inside the scope counts as the try block, and nothing
        /// runs to handle a failure.
        /// </summary>
        public IDisposable StartScope() { scopeStart = context.Pending.Count; return new Block(Close); }

        void Close()
        {
            var all = context.Pending.Skip(scopeStart).ToList();
            var tryActs = all.Distinct().ToList();
            context.Pending.RemoveRange(scopeStart, all.Count);
            context.Pending.Add(() =>
            {
                Processed = true;
                try { tryActs.ForEach(a => a()); }
                catch (Exception e)
                {
                    HasException = true;
                    ErrorMessage = e.Message;
                    var se = e as ServerException;
                    ServerErrorCode = se?.ServerErrorCode ?? -1;
                    ServerErrorTypeName = se?.ServerErrorTypeName ?? e.GetType().FullName;
                    ServerErrorValue = se?.ServerErrorValue;
                    ServerStackTrace = e.StackTrace;
                }
            });
        }

        class Block : IDisposable
        {
            readonly Action onDispose;
            public Block(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() => onDispose();
        }
    }

    /// <summary>Credentials of a SharePoint Online user; the stand-in accepts any and hands out a cookie naming the user.</summary>
    public class SharePointOnlineCredentials : ICredentials
    {
        public SharePointOnlineCredentials(string username, SecureString password) { UserName = username; }
        public string UserName { get; }
        public NetworkCredential GetCredential(Uri uri, string authType) => new NetworkCredential(UserName, "");
        public string GetAuthenticationCookie(Uri url) => "SPOIDCRL=" + Uri.EscapeDataString(UserName ?? "") + "; path=/";
    }
}

namespace OfficeDevPnP.Core
{
    using System.Security.Cryptography.X509Certificates;
    using Microsoft.SharePoint.Client;

    // Sign-in is not rebuilt: the high-trust app-only context is a plain context for the site (the stand-in server
    // asks for no token).
    public class AuthenticationManager
    {
        public ClientContext GetHighTrustCertificateAppOnlyAuthenticatedContext(string siteUrl, string clientId, StoreName storeName,
            StoreLocation storeLocation, string certificateThumbprint, string certificateIssuerId) => new ClientContext(siteUrl);
    }
}

namespace OfficeDevPnP.Core.Utilities
{
    using System.Net.Http;

    public class PnPHttpProvider : HttpClient
    {
        /// <summary>
        /// retryCount, delay and userAgent are ignored here, so this behaves as a plain HttpClient,
        /// while PnP's provider retries throttled requests.
        /// </summary>
        public PnPHttpProvider(HttpMessageHandler handler, bool disposeHandler = false, int retryCount = 10, int delay = 500, string userAgent = null) : base(handler, disposeHandler) { }
    }

    public static class UrlUtility
    {
        public static string Combine(string path, params string[] relativePaths)
            => relativePaths.Aggregate(path ?? "", (acc, p) => acc.TrimEnd('/') + "/" + (p ?? "").TrimStart('/'));
    }
}

namespace Microsoft.SharePoint.Client
{
    public static class FolderAndFieldExtensions
    {
        /// <summary>The file of that name in the folder (Exists tells whether the store holds it).</summary>
        public static File GetFile(this Folder folder, string fileName) => folder.Files.GetByUrl(fileName);

        public static T GetFieldByInternalName<T>(this FieldCollection fields, string internalName) where T : Field
        {
            var field = fields.GetFieldByInternalName(internalName);
            return field == null ? null : field.Context.CastTo<T>(field);
        }
    }
}
