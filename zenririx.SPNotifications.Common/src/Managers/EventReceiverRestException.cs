/*
 * Describes a failed SharePoint REST call and builds a readable message for it. The constructor
 * first composes the message through BuildMessage, then stores the method, URL, status, body and
 * correlation id as read-only properties. Callers can branch on those properties, for example on
 * StatusCode 401. The reason phrase appears only in the message.
 */
namespace zenririx.SPNotifications.Common.Managers
{
    using System;
    using System.Text;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class EventReceiverRestException : Exception
    {
        public EventReceiverRestException(string method, string url, int statusCode, string reasonPhrase, string responseBody, string correlationId)
            : base(BuildMessage(method, url, statusCode, reasonPhrase, responseBody, correlationId))
        {
            this.Method = method;
            this.Url = url;
            this.StatusCode = statusCode;
            this.ResponseBody = responseBody;
            this.CorrelationId = correlationId;
        }

        public string Method { get; }

        public string Url { get; }

        public int StatusCode { get; }

        public string ResponseBody { get; }

        public string CorrelationId { get; }

        private static string BuildMessage(string method, string url, int statusCode, string reasonPhrase, string responseBody, string correlationId)
        {
            var sb = new StringBuilder();
            // For example a failed add reads "POST <endpoint> -> 403 Forbidden", followed by the
            // server's error text if one was found.
            sb.Append(method).Append(' ').Append(url).Append(" -> ").Append(statusCode).Append(' ').Append(reasonPhrase);
            string detail = ExtractODataMessage(responseBody);
            if (!string.IsNullOrEmpty(detail))
            {
                sb.Append(". ").Append(detail);
            }

            if (!string.IsNullOrEmpty(correlationId))
            {
                sb.Append(" (SPRequestGuid: ").Append(correlationId);
            }

            return sb.ToString();
        }

        private static string ExtractODataMessage(string body)
        {
            if (string.IsNullOrEmpty(body))
            {
                return null;
            }

            try
            {
                JObject json = JObject.Parse(body);
                // Three error shapes are tried in order: verbose OData error.message.value, then
                // error.message, then odata.error.message.value. The first one present wins.
                JToken message = json.SelectToken("error.message.value")
                    ?? json.SelectToken("error.message")
                    ?? json.SelectToken("odata.error.message.value");
                if (message != null)
                {
                    return message.ToString();
                }
            }
            catch (Exception)
            {
                // Not JSON — fall through and return (truncated) raw body.
            }

            // When the body is not JSON or has no known error field, the raw body is used, capped
            // at 2000 characters. A 5000-character page keeps only its first 2000.
            return body.Length > 2000 ? body.Substring(0, 2000) : body;
        }
    }
}
