/*
 * Typed evaluation result for the rich-text action: the parsed source item id and the text with
 * its line breaks removed.
 */
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertRichTextToPdf
{
    public class InsertRichTextToPdfExpressionsResult: BaseInsertImageToPdfExpressionsResult
    {
        public int ListItemId { get; set; }
        public string Text { get; set; }
    }
}
