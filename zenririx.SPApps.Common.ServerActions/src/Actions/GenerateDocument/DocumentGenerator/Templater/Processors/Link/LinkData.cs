/*
 * Holds a link's text and its target, which ResolveLink reads as a string or FieldUrlValue.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Link
{
    public class LinkData
    {
        public object Url { get; set; }
        public string Text { get; set; }

        public LinkData()
        {
        }
    }
}
