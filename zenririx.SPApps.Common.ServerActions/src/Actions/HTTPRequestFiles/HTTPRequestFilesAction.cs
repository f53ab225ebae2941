/*
 * Sends a POST request whose body is multipart form data built from two evaluated expressions:
 * "Data" becomes text parts and "FilesData" becomes file parts loaded through FileResolver.
 * SendRequest builds that content first, then turns the remaining evaluated values into request
 * headers, then sends. Both builders wrap every failure, including their own size checks, in an
 * HttpRequestException with a generic message and the cause as InnerException. Limits are enforced
 * while parts are added, so a request that breaks one is never sent.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequestFiles
{
    public class HTTPRequestFilesAction : HTTPRequestBaseAction
    {
        public HTTPRequestFilesAction(HTTPRequestFilesActionData actionData, ExecuteActionsRunnerData runnerData)
            : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        private HTTPRequestFilesActionData ActionData { get; set; }

        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }

        /// <summary>
        /// Wraps the normalized response so it is exposed as ResponseBody.
        /// </summary>
        protected override void SetResponseOutput(object output)
        {
            HTTPRequestFilesActionOutputs HTTPRequestFilesOutputs = new HTTPRequestFilesActionOutputs()
            {
                ResponseBody = output
            };
            SetOutput(HTTPRequestFilesOutputs);
        }

        protected override HttpMethod GetHttpMethod()
        {
            return HttpMethod.Post;
        }

        protected override async Task<HttpResponseMessage> SendRequest(HttpClient httpClient, HttpRequestMessage requestMessage, Dictionary<string, ExpressionEvaluationResult> values, string httpTriggerRequestsCount)
        {

            MultipartFormDataContent multipartContent = new MultipartFormDataContent();

            // "Data" and "FilesData" must both be present in values, or the dictionary indexer
            // throws KeyNotFoundException before anything is sent; text parts are added before
            // file parts, so they come first in the body.
            var vars = values["Data"].EvaluationResult;
            SetMultipartFormData(vars, multipartContent);
            var files = values["FilesData"].EvaluationResult;
            SetMultiFile(files, multipartContent);
            requestMessage.Content = multipartContent;
            // The files timeout travels in the request's property bag under "TimeSpanTimeout";
            // this method only sets it.
            requestMessage.Properties["TimeSpanTimeout"] = HTTPRequestConstants.DefaultFilesTimeout;

            // These comparisons use full keys, so only keys exactly "Url", "FilesData" or
            // "TypeData" are dropped here; "Data" passes and is removed below after its prefix is
            // stripped.
            var dynamicValues = values
            .Where(f => !f.Key.Equals("Url", StringComparison.OrdinalIgnoreCase)
                     && !f.Key.Equals("FilesData", StringComparison.OrdinalIgnoreCase)
                     && !f.Key.Equals("TypeData", StringComparison.OrdinalIgnoreCase))
            .ToList();

            foreach (var item in dynamicValues)
            {

                // Keeps the text after the last dot: "Headers.Authorization" becomes
                // "Authorization"; a key without a dot has LastIndexOf -1, so the whole key is
                // kept.
                string formKey = item.Key.Substring(item.Key.LastIndexOf('.') + 1);

                // Content-Type is a content header, which HttpRequestHeaders.Add rejects with an
                // exception, and the multipart content already carries its own Content-Type with
                // the boundary.
                if (!formKey.Equals("Data", StringComparison.OrdinalIgnoreCase) &&
                    !formKey.Equals(HTTPRequestConstants.ContentTypeHeaderKey, StringComparison.OrdinalIgnoreCase))
                {
                    requestMessage.Headers.Add(formKey, item.Value.EvaluationResult?.ToString());
                }
            }

            // The trigger request count is sent as a header only when one was supplied; null or
            // empty adds nothing.
            if (!string.IsNullOrEmpty(httpTriggerRequestsCount))
            {
                requestMessage.Headers.Add(HttpTriggerRequestCountProvider.TriggerCountKeyHeader, httpTriggerRequestsCount);

            }
            return await httpClient.SendAsync(requestMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// Parses the data as a JSON object of string values and adds one text part per entry,
        /// named by its key. A string is parsed directly; any other object is serialized and parsed
        /// back, so a dictionary or JObject ends up in the same shape.
        /// </summary>
        private void SetMultipartFormData(object data, MultipartFormDataContent multipartContent)
        {
            try
            {

                Dictionary<string, string> formDataVariables = null;

                if (data is string)
                {

                    formDataVariables = JsonConvert.DeserializeObject<Dictionary<string, string>>((string)data);
                }
                else
                {
                    formDataVariables = JsonConvert
                        .DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(data));

                }

                // A null value, or the JSON text "null", yields no map and adds no text parts.
                if (formDataVariables == null) return;

                long totalFormDataSize = 0;

                foreach (var item in formDataVariables)
                {
                    string value = item.Value ?? string.Empty;
                    // The limit counts UTF-8 bytes of the values, not characters, and not the
                    // keys: values "ab" and "é" add 2 and 2, a running total of 4.
                    long byteCount = Encoding.UTF8.GetByteCount(value);
                    totalFormDataSize += byteCount;

                    // Checked before the part is added, so the value that crosses the limit is
                    // never added.
                    if (totalFormDataSize > HTTPRequestConstants.MaxRequestContentBufferSize)
                    {
                        throw new HttpRequestException(
                            $"The total size of the request content exceeds the maximum buffer size ({HTTPRequestConstants.MaxRequestContentBufferSize} bytes).");
                    }

                    multipartContent.Add(new StringContent(value), item.Key);
                }


            }
            catch (Exception ex)
            {
                // JSON errors and the size check alike surface with this message and the original
                // exception as InnerException.
                throw new HttpRequestException("Failed to process the multipart form data.", ex);
            }
        }

        /// <summary>
        /// Adds file parts from a JSON object that maps form field names to file references;
        /// PrepareValue can expand one value into several references, and each resolved file
        /// becomes its own part under the same field name.
        /// </summary>
        private void SetMultiFile(object data, MultipartFormDataContent multipartContent)
        {
            try
            {
                Dictionary<string, object> filesVariables = null;

                if (data is string)
                {

                    filesVariables = JsonConvert.DeserializeObject<Dictionary<string, object>>((string)data);
                }
                else
                {
                    filesVariables = JsonConvert
                        .DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(data));

                }
                if (filesVariables == null) return;
                // The count limit applies to field names and is checked before any file is
                // resolved; a field that expands into several files counts once.
                if (filesVariables.Count > HTTPRequestConstants.MaxFileCount)
                    throw new HttpRequestException($"Maximum {HTTPRequestConstants.MaxFileCount} allowed");

                long totalBytes = 0;

                var fileResolver = new FileResolver(
                ExecutionContext,
                HTTPRequestConstants.AllowedExtensions);

                foreach (var file in filesVariables)
                {
                    var value = fileResolver.PrepareValue(file.Value);

                    foreach (var fileUrl in value)

                    {
                        // Disposing each resolved file at the end of the block releases its stream
                        // before the next reference is resolved.
                        using (var fileResult = fileResolver.ResolveFile(fileUrl))

                        {
                            if (fileResult == null || fileResult.Stream == null)
                                throw new Exception("Error. File " + fileUrl + " not found.");

                            // MemoryStream.ToArray returns a new array, so the part's content
                            // stays valid after the stream is disposed; a stream of any other type
                            // fails the cast and lands in the catch.
                            var bytes =
                                ((MemoryStream)fileResult.Stream).ToArray();

                            if (bytes == null || bytes.Length == 0)
                                throw new HttpRequestException("Error. File " + file.Key + " is empty.");

                            // The per-file limit is checked before the running total, so one
                            // oversized file reports its own error rather than the total error.
                            if (bytes.Length > HTTPRequestConstants.MaxFileSizeBytes)
                                throw new HttpRequestException(
                                    $"File {file.Key} exceeds the maximum size of {HTTPRequestConstants.MaxFileSizeBytes} bytes (10MB)."
                                );

                            totalBytes += bytes.Length;
                            // The total spans every field and every file under it: files of 4 and
                            // 7 bytes bring it to 11, so files each under the per-file limit can
                            // still fail together.
                            if (totalBytes > HTTPRequestConstants.MaxTotalSizeBytes)
                                throw new HttpRequestException(
                                    $"Total size of all files exceeds the maximum allowed of {HTTPRequestConstants.MaxTotalSizeBytes} bytes (100MB)."
                                );

                            var byteContent = new ByteArrayContent(bytes);

                            byteContent.Headers.ContentType =
                                new MediaTypeHeaderValue(fileResult.MimeType);


                            // The third argument sets the part's file name, sent in its
                            // Content-Disposition header.
                            multipartContent.Add(
                                byteContent,
                                file.Key,
                                fileResult.FileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or empty file, a size breach and a JSON error all surface with this
                // message and the cause as InnerException.
                throw new HttpRequestException("Failed to process the file list data.", ex);
            }
        }
    }
}
