using System;

namespace zenririx.SPApps.Common.ServerAPI.HttpTrigger
{
    /// <summary>
    /// Written from its caller (Managers/FileResolver): a file sent with a web-trigger request is named in a
    /// flow by a placeholder path, "HttpTriggerFile://&lt;file name&gt;" (format chosen here; the first commit
    /// does not show it). FileResolver reads such a file from the trigger's file storage instead of the site.
    /// </summary>
    public static class HttpTriggerFilePlaceholderProvider
    {
        public const string FilePlaceholderPrefix = "HttpTriggerFile://";

        public static bool IsHttpTriggerFilePath(string url)
        {
            return !string.IsNullOrEmpty(url) && url.Trim().StartsWith(FilePlaceholderPrefix, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetFileNameByPlaceholder(string url)
        {
            return IsHttpTriggerFilePath(url) ? url.Trim().Substring(FilePlaceholderPrefix.Length) : null;
        }
    }
}
