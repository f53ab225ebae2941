namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Literal
{
    /// <summary>
    /// value processor.
    /// </summary>
    public class ValueProcessor : BaseProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueProcessor"/> class.
        /// </summary>
        public ValueProcessor() : base(SupportedTags.Value)
        {
        }
    }
}
