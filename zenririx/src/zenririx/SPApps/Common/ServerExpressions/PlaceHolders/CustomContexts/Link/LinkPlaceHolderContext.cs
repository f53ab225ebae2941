/*
 * Turns a placeholder whose key starts with "[[link " into an HTML anchor. The class declares the
 * tag prefix "link" and the property names url, text and target. BuildHTML receives the evaluated
 * values in a dictionary keyed by those names. From them it writes one encoded `<a>` element whose
 * href is made absolute against the web URL. Without a url value the result is an empty string.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Actions;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System.Web;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Link
{
    [PlaceHolderContextDefinition("Link",
        Key = "[[link ",
        KeyStartWith = true,
        Group = PlaceholderGroup.Server
        )]
    public class LinkPlaceHolderContext : BaseHtmlPlaceHolderContext
    {
        public LinkPlaceHolderContext()
        {

        }

        protected override string ExpressionTagPrefix { get => "link"; }
        protected override string[] ExpressionTagProps { get => new string[] { "url", "text", "target" }; }
        protected override string BuildHTML(ExpressionDataSource dataSource, IDictionary<string, object> evaluatedArgs)
        {
            string value = string.Empty;

            // url
            if (evaluatedArgs != null)
            {
                // Nothing is rendered unless url is present and non-null; a null evaluatedArgs
                // also leaves the empty string.
                if (evaluatedArgs.TryGetValue("url", out object varUrlValue) && varUrlValue != null)
                {
                    string url = varUrlValue.ToString();
                    string text = string.Empty;

                    // A FieldUrlValue (a SharePoint hyperlink field value) carries both address
                    // and description, so any separate text argument is ignored in that case.
                    if (varUrlValue is FieldUrlValue)
                    {
                        FieldUrlValue fieldUrlValue = (FieldUrlValue)varUrlValue;
                        url = fieldUrlValue.Url;
                        text = fieldUrlValue.Description;
                    }
                    else
                    {
                        // text
                        if (evaluatedArgs.TryGetValue("text", out object varTextValue) && varTextValue != null)
                        {
                            text = varTextValue.ToString();
                        }
                    }

                    // The address doubles as visible text when no text is given, e.g. url
                    // "/sites/a/doc.aspx" with no text shows "/sites/a/doc.aspx".
                    if (string.IsNullOrEmpty(text))
                    {
                        text = url;
                    }

                    // target
                    string target = string.Empty;
                    if (evaluatedArgs.TryGetValue("target", out object varTargetValue) && varTargetValue != null)
                    {
                        string strTarget = varTargetValue.ToString();
                        // The target attribute is written only when supplied; HtmlEncode turns a
                        // quote in it into an entity instead of ending the attribute.
                        target = " target=\"" + HttpUtility.HtmlEncode(strTarget) + "\"";
                    }

                    // The href is made absolute before encoding, and the text is encoded too, so
                    // markup in a description appears as literal characters.
                    value =
                    "<a " +
                    "href=\"" + HttpUtility.HtmlEncode(UrlUtility.EnsureMakeAbsoluteUrl(url, dataSource.WebUrl)) + "\"" +
                    target +
                    ">" +
                        HttpUtility.HtmlEncode(text) +
                    "</a>";

                }
            }

            return value;

        }

    }
}
