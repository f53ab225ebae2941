// Stand-in for namespaces of the SharePoint client library and OfficeDevPnP.Core that the project names in
// using lines but whose types it does not call yet.
namespace Microsoft.SharePoint.Client.Sharing { internal class NamespaceMarker { } }
namespace OfficeDevPnP.Core.Extensions { internal class NamespaceMarker { } }
