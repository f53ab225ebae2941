using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Connectors;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Link
{
    public static class LinkPlaceholderProvider
    {
        /// <summary>
        /// Every element must be a KeyValuePair&lt;string, object&gt;. Keys are case-sensitive, and
        /// a later duplicate overwrites an earlier one.
        /// </summary>
        public static LinkData CreateLinkData(List<object> tagValues)
        {
            var linkData = new LinkData();
            foreach (KeyValuePair<string, object> metaData in tagValues)
            {
                switch (metaData.Key)
                {
                    // The url key may hold a Url/Title field value instead of a plain string
                    case "url":
                        linkData.Url = metaData.Value;
                        break;
                    case "text":
                        linkData.Text = metaData.Value?.ToString();
                        break;
                }
            }
            return linkData;
        }

        /// <summary>
        /// Resolves the raw url/text value pair of the @Link processor into a final link.
        /// When no explicit text is given the url is used as display text; for Url/Title
        /// field values the description of the field is used.
        /// </summary>
        public static void ResolveLink(LinkData linkData, out string linkUrl, out string linkText)
        {
            linkUrl = string.Empty;
            linkText = linkData.Text;

            // Any url value that is neither a string nor a FieldUrlValue leaves linkUrl empty.
            if (linkData.Url is string urlText)
            {
                linkUrl = urlText;
            }
            else if (linkData.Url is FieldUrlValue fieldUrlValue)
            {
                linkUrl = fieldUrlValue.Url;
                // Explicit text always wins over the field's description.
                if (string.IsNullOrEmpty(linkText))
                {
                    linkText = fieldUrlValue.Description;
                }
            }

            // The text falls back to the url, so a link with no usable text shows its address. It
            // can still be empty if both are empty.
            if (string.IsNullOrEmpty(linkText))
            {
                linkText = linkUrl;
            }
        }
    }
}
