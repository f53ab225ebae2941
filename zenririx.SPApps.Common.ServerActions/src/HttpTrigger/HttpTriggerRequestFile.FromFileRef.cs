using zenririx.SPApps.Common.ServerAPI.HttpTrigger;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger;

namespace zenririx.SPApps.Common.ServerActions.HttpTrigger
{
    /// <summary>
    /// Written from its caller (006's HttpTriggerProcessor): a file named in a stored request (HttpTriggerActionJsonDataModel).
    /// Its Path is the placeholder a flow names it by ("HttpTriggerFile://&lt;name&gt;", HttpTriggerFilePlaceholderProvider);
    /// FileResolver reads such a path from the trigger's file storage.
    /// </summary>
    public partial class HttpTriggerRequestFile
    {
        public HttpTriggerRequestFile(RequestFileRef fileRef)
        {
            Name = fileRef.Name;
            Size = fileRef.Size;
            Extension = System.IO.Path.GetExtension(fileRef.Name);
            Path = HttpTriggerFilePlaceholderProvider.FilePlaceholderPrefix + fileRef.Name;
        }
    }
}
