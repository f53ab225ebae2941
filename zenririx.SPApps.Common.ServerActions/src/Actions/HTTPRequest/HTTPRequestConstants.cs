/*
 * Shared limits and keys for the HTTP actions: timeouts, buffer caps, the single allowed scheme,
 * header names, the JSON property names used as evaluation keys, and file upload limits.
 */
using zenririx.SPApps.Common.ServerActions;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest
{
	public class HTTPRequestConstants
	{
		public static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);
		/// <summary>
		/// Bytes, about 1 MB; CreateHttpClient applies it to every client it builds.
		/// </summary>
		public static long MaxResponseContentBufferSize = 1000000;
		/// <summary>
		/// 10,000,000 bytes.
		/// </summary>
		public static long MaxRequestContentBufferSize = 1000000 * 10;
		public static string AllowedUriScheme = Uri.UriSchemeHttps;
		public static string RequestDigestHeaderKey = "X-RequestDigest";

		public static string ContentTypeHeaderKey = "Content-Type";
		/// <summary>
		/// Used as the key into the evaluation results dictionary in ExecuteActionAsync.
		/// </summary>
		public const string ApiUrl = "Url"; // the JSON name of HTTPRequestActionData.Url
		public const string Headers = "Headers"; // the JSON name of HTTPRequestActionData.Headers
		public static TimeSpan DefaultFilesTimeout = TimeSpan.FromSeconds(180);
		// Max per-file and total size
		public static long MaxFileSizeBytes = 20L * 1024 * 1024;      // 20 MB
		/// <summary>
		/// 20 files at the 20 MB cap also total exactly 400 MB.
		/// </summary>
		public static long MaxTotalSizeBytes = 400L * 1024 * 1024;      // 400 MB
		public static int MaxFileCount = 20;
		public static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
		{
			".pdf", ".docx", ".xlsx", ".msg", ".txt", ".png", ".jpg", ".xml", ".hl7", ".ps",
			".csv", ".ppt", ".dot", ".rtf", ".xls", ".mht", ".tex"
		};

	}
}
