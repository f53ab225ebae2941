/*
 * Output of the files request, holding only the response body.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequestFiles
{
    internal class HTTPRequestFilesActionOutputs
    {
        public object ResponseBody { get; set; }
    }
}
