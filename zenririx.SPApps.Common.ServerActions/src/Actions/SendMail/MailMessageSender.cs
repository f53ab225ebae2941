/*
 * Sends an e-mail through the SharePoint REST SendEmail endpoint of a host web, authenticating
 * with a bearer token. Mail carries the message as plain strings. SPMessageSender builds the
 * endpoint once from the host web URL, optionally escapes the body, serialises the message into
 * the verbose OData EmailProperties shape and posts it. Recipient strings are split on semicolons
 * into the results arrays that verbose OData uses for collections. Failures surface as an
 * Exception that carries the server's response text where one was read.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Security;

namespace zenririx.SPApps.Common.ServerActions.Actions.SendMail
{
    /// <summary>
    /// Plain message holder. To, CC and BCC are semicolon-separated address lists, and SendAsText
    /// makes SendMessage escape Body before sending.
    /// </summary>
    public class Mail
    {
        public string From { get; set; }
        public string To { get; set; }
        public string BCC { get; set; }
        public string CC { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }
        public bool SendAsText { get; set; }
    }

    public class SPMessageSender
    {
        private readonly string _accessToken;
        private readonly string _endpoint;

        /// <summary>
        /// The endpoint is built by appending to hostweburl, so a URL that ends in a slash yields a
        /// double slash before _api.
        /// </summary>
        public SPMessageSender(string hostweburl, string token)
        {
            _accessToken = token;
            _endpoint = hostweburl + "/_api/SP.Utilities.Utility.SendEmail";
        }

        protected string Endpoint
        {
            get { return _endpoint; }
        }

        public void SendMessage(Mail mail)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Endpoint);
            request.ContentType = "application/json;odata=verbose";
            request.Method = "POST";

            // Accept and the authorization header are set before the request stream is written. The
            // request is only sent when GetResponse is called.
            request.Accept = "application/json;odata=verbose";
            request.Headers.Add(HttpRequestHeader.Authorization, new AuthenticationHeaderValue("Bearer", _accessToken).ToString());

            // Converting here overwrites Body on the caller's Mail object, so sending the same
            // instance twice escapes the text twice.
            if (mail.SendAsText)
            {
                mail.Body = ConvertToPlainText(mail.Body);
            }

            HttpWebResponse response = null;

            using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Null values are ignored, so an empty To, CC or BCC, for which
                // GetRecipientsAsObject returns null, is left out of the JSON rather than sent as
                // null.
                String body = JsonConvert.SerializeObject(
                    new
                    {
                        properties = new
                        {
                            __metadata = new
                            {
                                type = "SP.Utilities.EmailProperties"
                            },
                            From = mail.From,
                            To = GetRecipientsAsObject(mail.To),
                            CC = GetRecipientsAsObject(mail.CC),
                            BCC = GetRecipientsAsObject(mail.BCC),
                            Body = mail.Body,
                            Subject = mail.Subject
                        }
                    }, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                requestWriter.Write(body);
            }

            // GetResponse throws WebException for error status codes, which is caught first. The
            // Exception thrown below for another non-OK status is itself caught by the general
            // handler and rewrapped as "Error HttpWebRequest", with the response text as the inner
            // message.
            try
            {
                using (response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            throw new Exception(reader.ReadToEnd());
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                {
                    throw new Exception(reader.ReadToEnd(), webEx);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error HttpWebRequest", ex);
            }
        }

        /// <summary>
        /// Escapes &lt;, &gt;, &amp;, quotes and apostrophes with SecurityElement.Escape, then
        /// replaces each CRLF, CR or LF with &lt;br&gt;. For example, "a&lt;b", a line break, then
        /// "c" becomes "a&amp;lt;b&lt;br&gt;c". A null or empty escaped value is returned as is.
        /// </summary>
        private string ConvertToPlainText(string htmlBody)
        {
            string value = SecurityElement.Escape(htmlBody);

            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            Regex replaceNewLine = new Regex(@"(?:\r\n|\r|\n)", RegexOptions.Multiline);

            return replaceNewLine.Replace(value, "<br>");
        }

        private object GetRecipientsAsObject(string recipients)
        {
            object result = null;

            if (!String.IsNullOrEmpty(recipients))
            {
                result = new
                {
                    results = recipients.Split(';')
                };
            }

            return result;
        }
    }
}
