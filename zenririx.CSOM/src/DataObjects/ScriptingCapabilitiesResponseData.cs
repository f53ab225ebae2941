/*
 * Plain pair of boolean flags with no logic.
 */
namespace zenririx.CSOM.DataObjects
{
    public class ScriptingCapabilitiesResponseData
    {
        public bool ForceEnabled { get; set; }
        public bool RefreshRequired { get; set; }
    }
}
