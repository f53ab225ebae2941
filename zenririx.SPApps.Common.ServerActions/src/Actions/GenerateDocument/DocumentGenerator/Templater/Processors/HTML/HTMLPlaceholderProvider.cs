/*
 * Turns a raw placeholder value into HTMLData, which holds the HTML content and an optional inline
 * flag, or returns null when the value has no usable shape. A string is used as the content as is.
 * A non-empty list is read either as key/value metadata or by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.PartnerPortal.Connectors;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions.Processor;
using zenririx.SPApps.Common.ServerUtilities.Urls;
using ExecutionContext = zenririx.SPApps.Common.ServerActions.ExecutionContext;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.HTML
{
    public static class HtmlPlaceholderProvider
    {
        public static HTMLData CreateHtmlData(object tagValue)
        {
            var htmlData = new HTMLData();
            // A null value, an empty list and any other type fall through to the default branch
            // and yield null rather than an empty HTMLData.
            switch (tagValue)
            {
                // String content
                case string singleContent:
                    htmlData.Content = singleContent;
                    break;

                // Custom metadata collection
                case IList<object> metaAttributes when metaAttributes.Count > 0:
                    // The first element alone decides the shape: once it is a KeyValuePair, the
                    // loop casts every element, so each one must be a KeyValuePair. Keys match
                    // case-insensitively, unknown keys are ignored, and a repeated key overwrites
                    // the earlier value.
                    if (metaAttributes[0] is KeyValuePair<string, object>)
                    {
                        foreach (KeyValuePair<string, object> meta in metaAttributes)
                        {
                            switch (meta.Key.ToLower())
                            {
                                case "v":
                                case "content":
                                    htmlData.Content = meta.Value?.ToString() ?? string.Empty;
                                    break;
                                case "inline":
                                    // An inline value that doesn't parse as a bool leaves Inline
                                    // as it was.
                                    if (bool.TryParse(meta.Value?.ToString(), out bool inlineVal))
                                    {
                                        htmlData.Inline = inlineVal;
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // In positional form, element 0 is the content and element 1, if present,
                        // is the inline flag. For example, ["<b>x</b>", "true"] gives Content
                        // "<b>x</b>" and Inline true; any further elements are ignored.
                        htmlData.Content = metaAttributes[0]?.ToString() ?? string.Empty;
                        if (metaAttributes.Count > 1 && bool.TryParse(metaAttributes[1]?.ToString(), out bool inlineVal))
                        {
                            htmlData.Inline = inlineVal;
                        }
                    }
                    break;

                default:
                    return null;
            }

            // Null or empty content becomes one space, so a non-null result never has empty
            // content.
            if (string.IsNullOrEmpty(htmlData.Content))
            {
                htmlData.Content = " ";
            }

            return htmlData;
        }
    }
}
