using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Result of converting an HTML fragment into Excel cell content:
    /// the formatted text runs plus the hyperlink targets in their order of occurrence.
    /// </summary>
    public class ExcelHtmlConversionResult
    {
        public List<ExcelHtmlRun> Runs { get; } = new List<ExcelHtmlRun>();
        public List<string> HyperlinkUrls { get; } = new List<string>();

        /// <summary>
        /// Images found in the HTML, in their order of occurrence. Images are not part of the text flow.
        /// </summary>
        public List<ExcelHtmlImage> Images { get; } = new List<ExcelHtmlImage>();

        /// <summary>
        /// Whether the content contains a line break.
        /// </summary>
        public bool HasLineBreaks => Runs.Any(run => run.Text.Contains("\n"));
    }
}
