using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Expression;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Variable;
using Templater = zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using ClosedXML.Excel;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Processor for the "value" tag in an Excel template.
    /// This will replace the specified tag with the relevant value provided. The value may be dynamically resolved, such as expressions like "Date::AddDays()"
    /// </summary>
    public class ExcelValueProcessor : BaseExcelProcessor
    {
        /// <summary>
        /// All replacement behaviour comes from the base class; this type only binds it to the
        /// Value tag.
        /// </summary>
        public ExcelValueProcessor() : base(Templater.SupportedTags.Value)
        {
        }
    }
}
