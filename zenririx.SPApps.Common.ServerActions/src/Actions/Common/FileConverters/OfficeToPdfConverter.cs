/*
 * Converts one file in a SharePoint list to PDF and returns the PDF as a stream with the item's
 * name. ConvertAsync first renders the list data for that item ID and parses it as JSON. It checks
 * the file extension against an allowed list, then builds a conversion URL from a template found
 * in that JSON. Next it sends a GET request, retrying with a doubling delay on 429, 503 and
 * connection failures. Finally it copies a successful body into memory. Every failure reaches the
 * caller wrapped in one outer exception whose inner exception carries the detail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using CAML = zenririx.SPApps.Common.CamlQuery.CAML;
namespace zenririx.SPApps.Common.ServerActions.Actions.Common.FileConverters
{
    public class OfficeToPdfConverter
    {
        private readonly ListDataProvider _dataProvider;

        public OfficeToPdfConverter(ClientContext context)
        {
            _dataProvider = new ListDataProvider(context);
        }

        public async Task<(Stream, string)> ConvertAsync(List list, int itemId)
        {
            try
            {
                var jsonObject = GetItemData(list, itemId);
                // HasMetaData throws when the extension is missing, so false here only means an
                // extension that is present but not in ValidExtensions; the extension is read
                // again just to name it in the message.
                if (HasMetaData(jsonObject) == false)
                {
                    var extension = jsonObject.SelectToken("d.PageSnippet.document.document.FileExtension")
                        ?.Value<string>();
                    throw new Exception($"Extension {extension} is not supported for conversion, please re-upload the document again..");
                }

                var url = GetDownloadUrl(jsonObject);

                var name = GetName(jsonObject);

                // The body is copied into a MemoryStream before the response is disposed, so the
                // returned stream outlives the HTTP response and belongs to the caller. The retry
                // settings mean 5 attempts starting with a 10000 ms wait.
                using (var response = await SendRequestAsync(url, 5, 10000))
                    return (await ProcessResponse(response), name);
            }
            catch (Exception ex)
            {
                // Exceptions from every helper, including the retry loop's final one, arrive here
                // and are rethrown with the original kept as InnerException.
                throw new Exception("ConvertAsync Exception", ex);
            }
        }

        private ListDataProvider DataProvider => _dataProvider;

        /// <summary>
        /// Compared case-insensitively against the item's FileExtension, after each entry goes
        /// through SPMetadataTrim.
        /// </summary>
        private static string[] ValidExtensions =
        {
            "doc", "docx", "xls", "xlsx", "ppt", "pptx", "bmp", "emf", "eml",
            "emlx", "fodp", "fods", "fodt", "gif", "hwp", "jfif", "jif", "jpe", "jpeg", "jpg", "msg"
        };

        /// <summary>
        /// Reads the whole rendered-data stream as UTF-8 text before parsing; a read failure or
        /// invalid JSON is wrapped with a metadata-specific message.
        /// </summary>
        private JObject GetItemData(List d, int p)
        {
            try
            {
                var result = string.Empty;
                using (var stream = GetItemDataStream(d, p))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    result = reader.ReadToEnd();
                return JObject.Parse(result);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception caught while getting item file metadata", ex);
            }
        }

        private Stream GetItemDataStream(List d, int p)
        {
            // RecursiveAll lets the ID filter find items inside folders, not only those at the
            // list root.
            var view = new CAML.View() { Scope = "RecursiveAll" };
            view.Query = new CAML.Query()
            {
                Where = new WhereFilter()
                {
                    FilterElement = new EqualFilter()
                    {
                        FieldRef = new FieldRef {Name = "ID"},
                        Value = new ExpectedValue {Value = $"{p}", Type = "Text"}
                    }
                }
            };
            // The later lookups all read paths under d.PageSnippet.document from the JSON this
            // request returns.
            var parameters = new RenderListDataParameters()
            {
                RenderOptions = RenderListDataOptions.ListData | RenderListDataOptions.ListSchema |
                                RenderListDataOptions.ContextInfo | RenderListDataOptions.EnableMediaTAUrls,
                ViewXml = view.GetCAML()
            };

            return DataProvider.RenderListDataAsStream(d, parameters, null);
        }

        private string GetName(JObject jsonObject)
        {
            var link = jsonObject.SelectToken("d.PageSnippet.document.Name")?.Value<string>();

            // A missing token and an empty name are both rejected, so callers never get a null
            // name.
            if (string.IsNullOrEmpty(link))
            {
                throw new Exception("Name is null or empty");
            }

            return link;
        }

        private bool HasMetaData(JObject jsonObject)
        {
            var extensionName = jsonObject.SelectToken("d.PageSnippet.document.document.FileExtension")
                ?.Value<string>();

            // A missing extension is an error, not merely unsupported, which is why this throws
            // instead of returning false.
            if (string.IsNullOrEmpty(extensionName))
            {
                throw new Exception($"Item does not contain the required FileExtension metadata.");
            }
            return ValidExtensions.Any(a => a.SPMetadataTrim().Equals(extensionName, StringComparison.CurrentCultureIgnoreCase));
            
        }

        private Uri GetDownloadUrl(JObject jsonObject)
        {
            var linkTemplate = jsonObject.SelectToken("d.PageSnippet.document.documentConvertUrl")?.Value<string>();

            if (string.IsNullOrEmpty(linkTemplate))
            {
                throw new Exception("documentConvertUrl is null or empty");
            }

            // Each match is a brace-delimited placeholder. For
            // {documentConvertUrlFile.Transform('a', 'key')}, group 0 is the whole placeholder and
            // group 1 is key, the second quoted argument.
            var regex = new Regex(@"{.*?documentConvertUrlFile\.Transform\('.*?',\s?'(.*?)'.*?}", RegexOptions.IgnoreCase);

            var matches = regex.Matches(linkTemplate);

            if (matches.Count > 0)
            {
                foreach (Match m in matches)
                {
                    var value = m.Groups[0].Value;
                    var file = m.Groups[1].Value;

                    // The key is looked up first in requiredFile and then directly on the document
                    // object; the requiredFile value wins when both are present.
                    var v1 = jsonObject.SelectToken($"d.PageSnippet.document.document.requiredFile['{file}']")
                        ?.Value<string>();
                    var v2 = jsonObject.SelectToken($"d.PageSnippet.document.document.{file}")?.Value<string>();
                    var link = !string.IsNullOrEmpty(v1) ? v1 : v2;

                    if (string.IsNullOrEmpty(link))
                    {
                        throw new Exception("Missing 'requiredFile' with values from 'documentConvertUrlFile' field");
                    }

                    // Matches were taken from the original template, and each placeholder text is
                    // replaced literally, which also replaces any repeats of the same placeholder.
                    linkTemplate = linkTemplate.Replace(value, link);
                }
            }
            else
            {
                // A template with no placeholder is rejected even if it is already a complete URL.
                throw new Exception("Invalid format for the requiredFile template");
            }

            // Only absolute URIs are accepted, because the request below needs a full address.
            if (!Uri.TryCreate(linkTemplate, UriKind.Absolute,out Uri result))
            {
                throw new Exception("Cannot parse the link template into a valid uri");
            }
            
            return result;
        }

        private async Task<HttpResponseMessage> SendRequestAsync(Uri url, int retrialThreshold, int waitTime)
        {
            int triedNum = 0;
            int waitTimeInMilliSeconds = waitTime;
            // retrialThreshold counts attempts. With 5 attempts and 10000 ms, the waits are 10,
            // 20, 40, 80 and 160 seconds, and the last wait happens before the loop gives up.
            while (triedNum < retrialThreshold)
            {
                try
                {
                    HttpResponseMessage response = await SendRequestAsync(url);

                    // Only 429 and 503 are retried here. Any other status, including other errors,
                    // is returned so that ProcessResponse can report it.
                    if (response.StatusCode == (HttpStatusCode) 429 || response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        TelemetryLogger.TrackException("Rate limit exceed triggered", new Dictionary<string, string>() { { "Status Code", response.StatusCode.ToString() },{"Retry Number", triedNum.ToString() } });
                        // The throttled response is disposed before waiting because it is
                        // discarded and a new one will be requested.
                        response.Dispose();
                        await Task.Delay(waitTimeInMilliSeconds);
                        triedNum++;
                        waitTimeInMilliSeconds *= 2;
                        continue;
                    }
                    return response;
                }
                catch (WebException exception)
                {
                    {
                        if (exception.Status == WebExceptionStatus.NameResolutionFailure || exception.Status == WebExceptionStatus.ConnectFailure)
                        {
                            TelemetryLogger.TrackException(exception, new Dictionary<string, string>() {{"Exception", exception.Message}, {"Retry Number", triedNum.ToString() }});
                            await Task.Delay(waitTimeInMilliSeconds);
                            triedNum++;
                            waitTimeInMilliSeconds *= 2;
                            continue;
                        }
                        // Other WebException statuses are not retried; ExceptionDispatchInfo
                        // rethrows them with their original stack trace.
                        ExceptionDispatchInfo.Capture(exception).Throw();
                    }
                }
                catch (HttpRequestException httpException)
                {

                    {
                        // An HttpRequestException is retried only when its inner WebException
                        // reports a name-resolution or connect failure; everything else is
                        // rethrown unchanged.
                        if (httpException.InnerException is WebException innerException) 
                            if (innerException.Status ==WebExceptionStatus.NameResolutionFailure || innerException.Status == WebExceptionStatus.ConnectFailure)
                            {
                                TelemetryLogger.TrackException(httpException, new Dictionary<string, string>() {{"Exception", httpException.Message }, { "Inner Exception", innerException.Message }, { "Retry Number", triedNum.ToString() }});
                                await Task.Delay(waitTimeInMilliSeconds);
                                triedNum++;
                                waitTimeInMilliSeconds *= 2;
                                continue;
                            }
                        ExceptionDispatchInfo.Capture(httpException).Throw();
                    }
                }
            }
            // Reached only when every attempt ended in a retryable status or connection failure.
            throw new Exception($"Maximum retrieaval achieved ({retrialThreshold}).");
        }


        private async Task<HttpResponseMessage> SendRequestAsync(Uri url)
        {
            // A new HttpClient is created and disposed per attempt; the request message is
            // disposed too, but the returned response is left for the caller to dispose.
            using (HttpClient httpClient = new HttpClient())
            using (HttpRequestMessage httpRequest = new HttpRequestMessage())
            {

                httpRequest.RequestUri = url;
                httpRequest.Method = HttpMethod.Get;
                // The 60-second value is only stored in the request's property bag under
                // RequestTimeout; the client's own Timeout property is not changed.
                httpRequest.Properties["RequestTimeout"] = TimeSpan.FromSeconds(60);
                HttpResponseMessage response = await httpClient.SendAsync(httpRequest);
                return response;
            }
        }




        private async Task<Stream> ProcessResponse(HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new HttpRequestException("No response was obtained from the provided conversion url");
            }

            // For a failed status the body is read on a best-effort basis, so an unreadable body
            // still leads to the status-code exception below.
            if (response.IsSuccessStatusCode == false)
            {
                var result = string.Empty;
                try
                {
                    result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                }

                // Status, reason phrase and any body text are logged before throwing, because the
                // exception message itself carries only the status and reason.
                TelemetryLogger.TrackException("PDF Conversion APi Exception", new Dictionary<string, string>(){{"StatusCode", response.StatusCode.ToString()}, {"ResponseMessage", response.ReasonPhrase}, {"Response Body", result}});
                var exception =
                    $"Conversion api returned invalid status code {(int) response.StatusCode}, response message is {response.ReasonPhrase}";
                // A non-empty error body is kept as the inner exception so that it reaches the
                // caller through the outer wrapper.
                if (!string.IsNullOrEmpty(result))
                {
                    throw new HttpRequestException(exception, new Exception(result)); 
                }
                throw new HttpRequestException(exception);
            }

            var stream = new MemoryStream();
            await response.Content.CopyToAsync(stream).ConfigureAwait(false);
            // The stream is rewound after copying so that the caller reads the PDF from its first
            // byte.
            stream.Position = 0;

            return stream;
        }
    }
}
