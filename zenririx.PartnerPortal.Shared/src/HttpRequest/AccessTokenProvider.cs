/*
 * Reads the bearer token that the client object model puts on its own request. A clone of the
 * given context is aimed at WebUrl, a handler copies the Authorization header as the request goes
 * out, and ExecuteQuery sends that request.
 */
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.PartnerPortal.Shared.HttpRequest
{
    public class AccessTokenProvider
    {
        private ClientContext Context { get; }
        
        private string WebUrl { get; }

        public AccessTokenProvider(ClientContext ctx, string webUrl)
        {
            Context = ctx;
            WebUrl = webUrl;
        }

        public string GetAccessToken()
        {
            string accesstoken = "";

            // Cloning keeps the handler off the caller's context, so that context's later requests
            // do not run it.
            ClientContext clientContext = Context.Clone(WebUrl);

            clientContext.ExecutingWebRequest +=
                new EventHandler<WebRequestEventArgs>((object sender, WebRequestEventArgs e) =>
                {
                    string authorization = e.WebRequestExecutor.RequestHeaders["Authorization"];
                    // Strips the "Bearer " prefix. The local variable is filled only once
                    // ExecuteQuery has sent the request.
                    accesstoken = authorization.Replace("Bearer ", "");
                });

            clientContext.ExecuteQuery();

            return accesstoken;
        }
    }
}
