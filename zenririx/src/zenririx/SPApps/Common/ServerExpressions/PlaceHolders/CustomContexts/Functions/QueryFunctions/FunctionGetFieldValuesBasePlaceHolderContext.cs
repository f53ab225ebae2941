/*
 * Shared base for the query functions. It resolves a list from a URL argument against the current
 * web and strips backticks from the argument text before that text is evaluated.
 */
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerAPI.Utilities;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions.QueryFunctions
{
    public abstract class FunctionGetFieldValuesBasePlaceHolderContext : FunctionV2PlaceHolderContext
    {
        protected FunctionGetFieldValuesBasePlaceHolderContext() { }

        protected List GetList(string listUrl)
        {
            Web web = this.ClientContext.Web;

            // A URL that is neither absolute nor starting with "/" is treated as web-relative. It
            // is combined with the web's server-relative URL, which is loaded first if it is
            // missing.
            if (!UrlUtility.IsAbsoluteUrl(listUrl) && !listUrl.StartsWith("/"))
            {
                web.EnsureProperty(w => w.ServerRelativeUrl);

                listUrl = UrlUtility.CombineUrl(web.ServerRelativeUrl, listUrl);
            }

            return web.GetList(listUrl);
        }

        protected internal override string GetParamsString()
        {
            // Every backtick is removed from the parameter text, so Fn(`'a'`) is evaluated as
            // Fn('a').
            return Regex.Replace(base.GetParamsString(), @"`", string.Empty);
        }
    }
}
