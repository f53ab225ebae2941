/*
 * Registers the Value tag as a processor; all of its cell handling comes from the base class, and
 * it also serves as the fallback for unmatched tags.
 */
using ClosedXML.Excel;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using DocumentFormat.OpenXml.Packaging;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelValueProcessor : BaseExcelProcessor
    {
        public ExcelValueProcessor() : base(Templater.SupportedTags.Value)
        {
        }
    }
}
