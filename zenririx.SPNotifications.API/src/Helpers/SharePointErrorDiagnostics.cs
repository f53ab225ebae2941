using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

namespace zenririx.SPNotifications.API.Helpers
{
    public static class SharePointErrorDiagnostics
    {
        private const int MaxResponseBodyLength = 2000;

        /// <summary>
        /// Join the message of an exception and every inner exception into one string
        /// </summary>
        public static string Flatten(Exception ex)
        {
            var messages = new List<string>();
            var current = ex;
            while (current != null)
            {
                messages.Add($"[{current.GetType().Name}] {current.Message}");
                current = current.InnerException;
            }
            return string.Join(" -> ", messages);
        }

        /// <summary>
        /// Build a diagnostics dictionary for a failed SharePoint connection.
        /// Walks the exception chain looking for a WebException so it can surface
        /// SharePoint's HTTP status, the WWW-Authenticate header (reveals which auth
        /// scheme was actually negotiated) and a snippet of the response body.
        /// You can pass any extra context (tenant, execution mode, ...) via <paramref name="context"/>.
        /// </summary>
        public static Dictionary<string, string> Build(Exception ex, IDictionary<string, string> context = null)
        {
            // Flatten and GetExceptionTypes both accept a null exception, producing empty strings.
            var diagnostics = new Dictionary<string, string>
            {
                ["Step"] = "Connecting to SharePoint site",
                ["ExceptionChain"] = string.Join(" -> ", GetExceptionTypes(ex)),
                ["AllMessages"] = Flatten(ex)
            };

            if (context != null)
            {
                foreach (var kvp in context)
                {
                    // Context entries overwrite the fixed keys above when a key matches. They are
                    // also overwritten by the response keys below when those are present.
                    diagnostics[kvp.Key] = kvp.Value;
                }
            }

            var current = ex;
            while (current != null)
            {
                // Only the first WebException in the chain that carries an HttpWebResponse is
                // used, because of the break below. A WebException without a response, such as a
                // DNS or timeout failure, is skipped and the walk goes on to its inner exception.
                if (current is WebException webEx && webEx.Response is HttpWebResponse response)
                {
                    diagnostics["HttpStatus"] = $"{(int)response.StatusCode} {response.StatusCode}";

                    var authenticateSchemes = GetAuthenticateSchemes(response);
                    if (!string.IsNullOrEmpty(authenticateSchemes))
                    {
                        diagnostics["WWW-Authenticate-Schemes"] = authenticateSchemes;
                    }

                    AddHeaderIfPresent(diagnostics, response, "Location");
                    AddHeaderIfPresent(diagnostics, response, "SPRequestGuid");
                    AddHeaderIfPresent(diagnostics, response, "X-MSDAVEXT_Error");

                    // Reading consumes the response stream and disposes it, so the body can be
                    // captured only once per response.
                    var body = ReadResponseBody(response);
                    if (!string.IsNullOrEmpty(body))
                    {
                        diagnostics["ResponseBody"] = body;
                    }

                    break;
                }

                current = current.InnerException;
            }

            return diagnostics;
        }

        private static IEnumerable<string> GetExceptionTypes(Exception ex)
        {
            var current = ex;
            while (current != null)
            {
                yield return current.GetType().FullName;
                current = current.InnerException;
            }
        }

        /// <summary>
        /// SharePoint returns a WWW-Authenticate header that can contain several schemes
        /// separated by commas, each with its own parameters (e.g.
        /// "Negotiate, Basic realm=\"SharePoint\", NTLM, FedAuth ..."). Keep only the
        /// scheme names so operators can immediately tell which authentication
        /// flow the server actually offered.
        /// </summary>
        private static string GetAuthenticateSchemes(HttpWebResponse response)
        {
            var header = response.Headers["WWW-Authenticate"];
            if (string.IsNullOrEmpty(header))
            {
                return null;
            }

            // Split on commas, then keep only the text before the first space in each part.
            // Parameters such as realm="SharePoint" drop out, and Distinct removes repeats. For
            // example, "Negotiate, NTLM, Negotiate" becomes "Negotiate, NTLM". A comma inside a
            // quoted parameter value would also split, which can add a stray token.
            var schemes = header.Split(',')
                .Select(part => part.Trim().Split(' ')[0])
                .Where(scheme => !string.IsNullOrEmpty(scheme))
                .Distinct();

            return string.Join(", ", schemes);
        }

        private static string ReadResponseBody(HttpWebResponse response)
        {
            try
            {
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    var body = reader.ReadToEnd();
                    if (string.IsNullOrEmpty(body))
                    {
                        return null;
                    }

                    // Cap the logged body at MaxResponseBodyLength characters. A 5000-character
                    // reply is stored as its first 2000 characters.
                    return body.Length > MaxResponseBodyLength
                        ? body.Substring(0, MaxResponseBodyLength)
                        : body;
                }
            }
            catch
            {
                return null;
            }
        }

        private static void AddHeaderIfPresent(Dictionary<string, string> diagnostics, HttpWebResponse response, string header)
        {
            // A missing header returns null from the indexer, and empty values are also skipped,
            // so the key is added only when there is something to show.
            var value = response.Headers[header];
            if (!string.IsNullOrEmpty(value))
            {
                diagnostics[header] = value;
            }
        }
    }
}
