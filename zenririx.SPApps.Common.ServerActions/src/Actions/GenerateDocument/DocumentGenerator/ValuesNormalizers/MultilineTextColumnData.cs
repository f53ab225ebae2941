/*
 * Carries a multiline text column's type through the JSON field info that
 * PlainMultiLineTextNormilizer writes and reads back.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.ValuesNormalizers
{
    using Microsoft.SharePoint.Client;

    public class MultilineTextColumnData
    {
        public MultilineTextFieldType MultilineTextFieldType { get; set; }
    }
}
