namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Value category a cell value is written as.
    /// </summary>
    public enum ExcelValueKind
    {
        /// <summary>Plain text. Default.</summary>
        String,
        /// <summary>
        /// Numeric value; the format comes from the hint's NumberFormat.
        /// </summary>
        Number,
        /// <summary>
        /// Date or date-time value; DateOnly marks a date without a time.
        /// </summary>
        DateTime
    }

    /// <summary>
    /// Formatting metadata for one resolved placeholder, derived from the list field schema.
    /// </summary>
    public class ExcelValueTypeHint
    {
        /// <summary>
        /// String unless set otherwise.
        /// </summary>
        public ExcelValueKind Kind { get; set; }

        /// <summary>
        /// Excel number format for the cell (e.g. "#,##0.00", "0.00", "0.00%").
        /// </summary>
        public string NumberFormat { get; set; }

        /// <summary>True when the field holds a date without a time.</summary>
        public bool DateOnly { get; set; }
    }
}
