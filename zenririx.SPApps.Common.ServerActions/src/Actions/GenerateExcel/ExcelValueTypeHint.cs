/*
 * Holds a settable kind, number format string and date-only flag describing a cell value.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelValueTypeHint
    {
        public ExcelValueTypeHint()
        {
        }

        public ExcelValueKind Kind { get; set; }
        public string NumberFormat { get; set; }
        public bool DateOnly { get; set; }
    }
}
