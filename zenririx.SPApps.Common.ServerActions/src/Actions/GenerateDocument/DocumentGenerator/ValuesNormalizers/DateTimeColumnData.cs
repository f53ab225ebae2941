/*
 * Carries a date column's display format through the JSON field info that DateTimeNormilizer
 * writes and reads back.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.ValuesNormalizers
{
    using Microsoft.SharePoint.Client;

    public class DateTimeColumnData
    {
        public DateTimeFieldFormatType DisplayFormat { get; set; }
    }
}
