/*
 * Builds LinkData from a link tag's key/value items and resolves it into a final URL and text,
 * taking both from a SharePoint FieldUrlValue when the URL is one.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Link
{
    public static class LinkPlaceholderProvider
    {
        /// <summary>
        /// Each item must be a KeyValuePair&lt;string, object&gt;, since foreach casts it; keys
        /// other than Url and Text are ignored, and a repeated key keeps its last value.
        /// </summary>
        public static LinkData CreateLinkData(List<object> tagValues)
        {
            LinkData linkData = new LinkData();
            foreach (KeyValuePair<string, object> tagItem in tagValues)
            {
                switch (tagItem.Key)
                {
                    case "Url":
                        linkData.Url = tagItem.Value;
                        break;
                    case "Text":
                        linkData.Text = tagItem.Value?.ToString();
                        break;
                }
            }
            return linkData;
        }

        /// <summary>
        /// Any other URL type yields an empty URL. The text falls back first to the field's
        /// description, then to the URL itself.
        /// </summary>
        public static void ResolveLink(LinkData linkData, out string linkUrl, out string linkText)
        {
            linkUrl = string.Empty;
            linkText = linkData.Text;

            if (linkData.Url is string urlString)
            {
                linkUrl = urlString;
            }
            else if (linkData.Url is FieldUrlValue fieldUrlValue)
            {
                linkUrl = fieldUrlValue.Url;
                if (string.IsNullOrEmpty(linkText))
                {
                    linkText = fieldUrlValue.Description;
                }
            }

            if (string.IsNullOrEmpty(linkText))
            {
                linkText = linkUrl;
            }
        }
    }
}
