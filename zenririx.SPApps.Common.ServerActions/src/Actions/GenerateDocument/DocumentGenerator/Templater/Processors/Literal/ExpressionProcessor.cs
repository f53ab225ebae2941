using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Literal
{
    /// <summary>
    /// Evaluate the expression and replace the result.
    /// </summary>
    public class ExpressionProcessor : BaseProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionProcessor"/> class.
        /// </summary>
        public ExpressionProcessor() : base(SupportedTags.Expression)
        {
        }
    }
}
