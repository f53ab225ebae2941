/*
 * Record output extended with the file's full and server-relative URLs and the id of its list
 * item.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Outputs
{
    public class UploadRecordActionOutput : RecordOutput
    {
        public string FileUrl { get; set; }
        public string FileServerRelativeUrl { get; set; }
        public int ListItemId { get; set; }
    }
}
