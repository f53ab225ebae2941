namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors
{
    /// <summary>
    /// What the Excel generator evaluates for a parsed tag (ExcelFileGenerator reads it as Param): the
    /// expression the document generator evaluates it with.
    /// </summary>
    public partial class ScopeData
    {
        public string Param => this.FullTag;
    }
}
