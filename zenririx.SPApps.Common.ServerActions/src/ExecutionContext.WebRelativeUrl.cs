using zenririx.SPApps.Common.ServerAPI.Utilities;

namespace zenririx.SPApps.Common.ServerActions
{
    // Written from its caller (GenerateDocumentAction's outputs): the server-relative URL of the current web.
    public partial class ExecutionContext
    {
        public string WebRelativeUrl => string.IsNullOrEmpty(this.WebUrl) ? this.WebUrl : UrlUtility.GetRelativeUrl(this.WebUrl);
    }
}
