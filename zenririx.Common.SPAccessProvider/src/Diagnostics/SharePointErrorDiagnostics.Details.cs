/*
 * Turns exceptions and failed HTTP responses from SharePoint calls into readable text and
 * key/value diagnostic payloads. Most helpers walk the InnerException chain from the outermost
 * exception inward: Flatten and BuildExceptionTypeChain record every level, IsAuthorizationFailure
 * tests every level, while Build and AddServerErrorDetails use only the first matching
 * WebException or ServerException. Build fills a dictionary from caller context, the HTTP
 * response's status, headers and body, then server error fields. The REST path instead folds
 * status, diag code, request guid, body and request context into the message of a new Exception.
 * Long bodies and traces are cut to 2000 characters by TruncateBody.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace zenririx.Common.SPAccessProvider.Diagnostics
{
    /// <summary>
    /// Shared helpers for SharePoint CSOM and raw REST diagnostics.
    /// </summary>
    public static partial class SharePointErrorDiagnostics
    {
        /// <summary>
        /// Joins every level of the chain as "Type: Message", outermost first, separated by "
        /// --&gt; "; e.g. an InvalidOperationException wrapping a WebException gives
        /// "InvalidOperationException: msg --&gt; WebException: msg". A null ex gives an empty
        /// string, not null.
        /// </summary>
        public static string? Flatten(Exception ex)
        {
            List<string> parts = new List<string>();
            for (Exception? cursor = ex; cursor != null; cursor = cursor.InnerException)
            {
                parts.Add(cursor.GetType().Name + ": " + cursor.Message);
            }

            return string.Join(" --> ", parts);
        }

        /// <summary>
        /// A null input becomes a placeholder exception rather than null. An AggregateException is
        /// flattened so nested aggregates collapse; if exactly one inner exception remains it is
        /// returned, otherwise the flattened aggregate is. Any other exception is returned
        /// unchanged.
        /// </summary>
        public static Exception Unwrap(Exception? ex)
        {
            if (ex is null)
            {
                return new Exception("Unknown exception.");
            }

            AggregateException aggregate = ex as AggregateException;
            if (!(aggregate is null))
            {
                AggregateException flattened = aggregate.Flatten();
                return (flattened.InnerExceptions.Count == 1) ? flattened.InnerExceptions[0] : flattened;
            }

            return ex;
        }

        /// <summary>
        /// Keys from context are copied after the three fixed entries, so a caller key named Error
        /// or ExceptionTypes replaces them; the HTTP and server keys added afterwards in turn
        /// overwrite caller keys of the same name.
        /// </summary>
        public static Dictionary<string, string> Build(Exception ex, IDictionary<string, string>? context = null)
        {
            var payload = new Dictionary<string, string>
            {
                { "Error", "SharePointCall" },
                { "ExceptionTypes", string.Join(" --> ", BuildExceptionTypeChain(ex)) },
                { "ExceptionFlattened", Flatten(ex) }
            };

            if (context != null)
            {
                foreach (var pair in context)
                {
                    payload[pair.Key] = pair.Value;
                }
            }

            // Only the first WebException carrying an HttpWebResponse is used; the break stops
            // there even if deeper levels hold another.
            for (Exception? cursor = ex; cursor != null; cursor = cursor.InnerException)
            {
                if (cursor is WebException webException && webException.Response is HttpWebResponse response)
                {
                    payload["HttpStatus"] = $"{(int)response.StatusCode} ({response.StatusCode})";

                    // Here DiagCode is taken from the X-SharePointHealthScore header, whereas the
                    // REST path reads diag from the JSON error body.
                    string? diagCode = GetHttpWebResponseHeader(response, "X-SharePointHealthScore");
                    if (!string.IsNullOrEmpty(diagCode))
                    {
                        payload["DiagCode"] = diagCode!;
                    }

                    AddHeader(payload, response, "request-id");
                    AddHeader(payload, response, "SPRequestGuid");
                    AddHeader(payload, response, "client-request-id");

                    string? responseBody = TryReadResponseBody(response);
                    if (!string.IsNullOrEmpty(responseBody))
                    {
                        payload["ResponseBody"] = TruncateBody(responseBody!);
                    }

                    break;
                }
            }

            // Runs last so server error fields are added on top of whatever the HTTP scan found.
            AddServerErrorDetails(payload, ex);

            return payload;
        }

        /// <summary>
        /// Copies fields from the first ServerException in the chain only and returns right after
        /// it; empty values are skipped and a ServerErrorCode of -1 is left out. A null target does
        /// nothing.
        /// </summary>
        public static void AddServerErrorDetails(IDictionary<string, string> target, Exception ex)
        {
            if (target is null) return;

            for (Exception? cursor = ex; cursor != null; cursor = cursor.InnerException)
            {
                if (cursor is ServerException serverException)
                {
                    AddIfNotEmpty(target, "ServerErrorType", serverException.ServerErrorTypeName);
                    if (serverException.ServerErrorCode != -1)
                    {
                        target["ServerErrorCode"] = serverException.ServerErrorCode.ToString(CultureInfo.InvariantCulture);
                    }

                    AddIfNotEmpty(target, "ServerErrorValue", serverException.ServerErrorValue);
                    AddIfNotEmpty(target, "ServerErrorCorrelation", serverException.ServerErrorTraceCorrelationId);
                    // Convert.ToString turns a null details object into an empty string, which
                    // AddIfNotEmpty then skips.
                    AddIfNotEmpty(target, "ServerErrorDetails", TruncateBody(Convert.ToString(serverException.ServerErrorDetails)));
                    AddIfNotEmpty(target, "ServerStackTrace", TruncateBody(serverException.ServerStackTrace));
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true at the first level showing denied access: an unauthorized-access exception
        /// type, a server error type name containing Unauthorized or AccessDenied in any letter
        /// case, or an HTTP 401 or 403 response. False only after the whole chain is checked.
        /// </summary>
        public static bool IsAuthorizationFailure(Exception ex)
        {
            for (Exception? cursor = ex; cursor != null; cursor = cursor.InnerException)
            {
                if (cursor is ServerUnauthorizedAccessException || cursor is UnauthorizedAccessException)
                {
                    return true;
                }

                if (cursor is ServerException serverException && !string.IsNullOrEmpty(serverException.ServerErrorTypeName))
                {
                    if (serverException.ServerErrorTypeName.IndexOf("Unauthorized", StringComparison.OrdinalIgnoreCase) >= 0
                        || serverException.ServerErrorTypeName.IndexOf("AccessDenied", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }

                if (cursor is WebException webException && webException.Response is HttpWebResponse response)
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the body without blocking; a failure to read is swallowed so the returned
        /// exception still carries the status and request context.
        /// </summary>
        async public static Task<Exception> BuildHttpFailureAsync(string operation, HttpResponseMessage response, string? requestContext = null)
        {
            string? body = null;
            try
            {
                if (response?.Content != null)
                {
                    body = await response.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                // Keep the original REST context.
            }

            return CreateHttpFailureException(operation, response, body, requestContext);
        }

        /// <summary>
        /// Same result as the async form, but waits for the body with GetResult, which blocks the
        /// calling thread.
        /// </summary>
        public static Exception BuildHttpFailure(string operation, HttpResponseMessage response, string? requestContext = null)
        {
            string? body = null;
            try
            {
                if (response?.Content != null)
                {
                    body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch
            {
                // Keep the original REST context.
            }

            return CreateHttpFailureException(operation, response, body, requestContext);
        }

        /// <summary>
        /// Builds one line such as "GetItems HttpStatus=404 ReasonPhrase=Not Found
        /// SPRequestGuid=... ResponseBody=..."; each part after the operation appears only when
        /// present, and body and request context are truncated. The exception is returned for the
        /// caller to throw.
        /// </summary>
        private static Exception CreateHttpFailureException(string operation, HttpResponseMessage? response, string? body, string? requestContext)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(operation);
            if (response != null)
            {
                builder.Append(" HttpStatus=").Append((int)response.StatusCode);
                builder.Append(" ReasonPhrase=").Append(response.ReasonPhrase);
            }

            string? diagCode = ExtractDiagCode(body);
            if (!string.IsNullOrEmpty(diagCode))
            {
                builder.Append(" DiagCode=").Append(diagCode);
            }

            string? requestGuid = GetHttpHeader(response, "SPRequestGuid");
            if (!string.IsNullOrEmpty(requestGuid))
            {
                builder.Append(" SPRequestGuid=").Append(requestGuid);
            }

            if (!string.IsNullOrEmpty(body))
            {
                builder.Append(" ResponseBody=").Append(TruncateBody(body!));
            }

            if (!string.IsNullOrEmpty(requestContext))
            {
                builder.Append(" RequestContext=").Append(TruncateBody(requestContext!));
            }

            return new Exception(builder.ToString());
        }

        /// <summary>
        /// Looks in error, then odata.error, and in each for diag, then innererror.diag; the first
        /// non-blank value is returned trimmed. Blank input, non-JSON text or a body with neither
        /// container gives null.
        /// </summary>
        private static string? ExtractDiagCode(string? body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                JObject root = JObject.Parse(body);
                JToken?[] containers = new[] { root["error"], root["odata.error"] };
                foreach (JToken? container in containers)
                {
                    if (container == null) continue;
                    JToken? node = container.SelectToken("diag") ?? container.SelectToken("innererror.diag");
                    if (node == null) continue;
                    // A non-string token is kept as its JSON text instead of failing a string
                    // conversion.
                    string value = (node.Type == JTokenType.String) ? node.Value<string>() : node.ToString();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value.Trim();
                    }
                }
            }
            catch
            {
                // Fall through to return null.
            }

            return null;
        }

        /// <summary>
        /// Returns null when the response, its headers or the named header is missing; several
        /// values are joined with commas.
        /// </summary>
        private static string? GetHttpHeader(HttpResponseMessage response, string headerName)
        {
            if (response?.Headers == null)
            {
                return null;
            }

            IEnumerable<string> values;
            if (!response.Headers.TryGetValues(headerName, out values))
            {
                return null;
            }

            return string.Join(",", values);
        }

        private static IEnumerable<string> BuildExceptionTypeChain(Exception ex)
        {
            for (Exception? cursor = ex; cursor != null; cursor = cursor.InnerException)
            {
                yield return cursor.GetType().Name;
            }
        }

        /// <summary>
        /// Splits the raw header on commas, trims each part and drops empty parts and duplicates,
        /// e.g. "a, b,,a" becomes "a,b".
        /// </summary>
        private static string? GetHttpWebResponseHeader(HttpWebResponse response, string headerName)
        {
            string? value = response.Headers[headerName];
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            IEnumerable<string> values = value!.Split(',')
                .Select(part => part.Trim())
                .Where(part => !string.IsNullOrEmpty(part))
                .Distinct();
            return string.Join(",", values);
        }

        /// <summary>
        /// Any error opening or reading the stream returns null, so building diagnostics does not
        /// throw from here; an empty body also returns null.
        /// </summary>
        private static string? TryReadResponseBody(HttpWebResponse response)
        {
            try
            {
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    string body = reader.ReadToEnd();
                    if (string.IsNullOrEmpty(body))
                    {
                        return null;
                    }
                    return TruncateBody(body);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null and empty input come back as they are; anything over 2000 characters keeps only its
        /// first 2000.
        /// </summary>
        private static string TruncateBody(string? body)
        {
            if (string.IsNullOrEmpty(body))
            {
                return body!;
            }

            const int MaxLength = 2000;
            return body!.Length <= MaxLength ? body! : body!.Substring(0, MaxLength);
        }

        /// <summary>
        /// Stores the header only when present, keyed by the header name itself.
        /// </summary>
        private static void AddHeader(IDictionary<string, string> target, HttpWebResponse response, string headerName)
        {
            string headerValue = response.Headers[headerName];
            if (!string.IsNullOrEmpty(headerValue))
            {
                target[headerName] = headerValue;
            }
        }

        private static void AddIfNotEmpty(IDictionary<string, string> target, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                target[key] = value;
            }
        }
    }
}
