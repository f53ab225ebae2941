/*
 * Handles Expression tags with the inherited default behaviour, binding only the tag kind.
 */
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelExpressionProcessor : BaseExcelProcessor
    {
        public ExcelExpressionProcessor() : base(SupportedTags.Expression)
        {
        }
    }
}
