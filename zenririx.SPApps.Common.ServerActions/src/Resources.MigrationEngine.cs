/*
 * Message texts and a request property key used when calling the SharePoint Online migration
 * engine.
 */
namespace zenririx.SPApps.Common.ServerActions
{
    public static partial class Resources
    {
        /// <summary>The request property under which CopyJobManager puts its per-request timeout.</summary>
        public const string HttpRequestMessageProperty_RequestTimeoutFieldName = "RequestTimeout";

        /// <summary>
        /// The three plain texts cover, in order, the service being unreachable, no response at
        /// all, and a response that carries no data.
        /// </summary>
        public const string Exception_SharePointOnlineMigrationEngineServicesIssue = "The SharePoint Online migration engine services could not be reached.";
        public const string Exception_NoResponseFromSharePointOnlineMigrationEngine = "No response from the SharePoint Online migration engine.";
        public const string Exception_NoDataInResponseFromSharePointOnlineMigrationEngine = "No data in the response from the SharePoint Online migration engine.";
        /// <summary>{0}: the HTTP status code, {1}: its reason phrase.</summary>
        public const string Exception_UnexpectedResponseFromSharePointOnlineMigrationEngine = "Unexpected response from the SharePoint Online migration engine: HTTP {0} ({1}).";
    }
}
