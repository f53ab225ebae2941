using System;
using System.Configuration;
using System.Web;

namespace zenririx.SPApps.Common.ServerAPI.HttpTrigger
{
    /// <summary>
    /// The address a web trigger is called at: the trigger end point (setting "HttpTriggerEndPoint"), the triggered
    /// action's reference id and its key.
    /// </summary>
    public static class HttpTriggerUrlProvider
    {
        public static string GetFullHttpTriggerUrl(Guid referenceId, string apiKey)
        {
            string endPoint = (ConfigurationManager.AppSettings["HttpTriggerEndPoint"] ?? string.Empty).TrimEnd('/');
            return $"{endPoint}/{referenceId}?apiKey={HttpUtility.UrlEncode(apiKey)}";
        }
    }
}
