/*
 * Carries the raw query CAML and view XML that CAMLProvider parses and merges.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    public class CamlModel
    {
        public string Query { get; set; }

        public string ViewXml { get; set; }
    }
}
