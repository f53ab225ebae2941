/*
 * Contract that returns script code as text for a given file URL.
 */
namespace zenririx.SPApps.Common.ServerExpressions
{
    public interface IExternalScriptLoader
    {
        string GetScriptCode(string fileUrl);
    }
}
