// Stand-in for Microsoft.SharePoint.Client.Utilities: HttpUtility (SharePoint's url key/value
// encoding), Utility.SendEmail and EmailProperties. Sent mail is kept in the site's store file.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client.Utilities
{
    public static class HttpUtility
    {
        public static string UrlKeyValueEncode(string keyOrValueToEncode) => keyOrValueToEncode == null ? null : Uri.EscapeDataString(keyOrValueToEncode);
        public static string UrlKeyValueDecode(string keyOrValueToDecode) => keyOrValueToDecode == null ? null : Uri.UnescapeDataString(keyOrValueToDecode.Replace("+", " "));
    }

    public class EmailProperties
    {
        public IEnumerable<string> To { get; set; }
        public IEnumerable<string> CC { get; set; }
        public IEnumerable<string> BCC { get; set; }
        public string From { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public static class Utility
    {
        /// <summary>Queues the mail; ExecuteQuery records it in the site's SentMails (a server would send it).</summary>
        public static void SendEmail(ClientRuntimeContext context, EmailProperties properties)
        {
            if (properties.To == null || !properties.To.Any()) throw new ArgumentException("A recipient must be specified.");
            context.Queue(() => context.SiteData.SentMails.Add(JObject.FromObject(new
            {
                Time = DateTime.UtcNow,
                To = properties.To?.ToArray(),
                CC = properties.CC?.ToArray(),
                BCC = properties.BCC?.ToArray(),
                properties.From,
                properties.Subject,
                properties.Body,
            })));
        }
    }
}
