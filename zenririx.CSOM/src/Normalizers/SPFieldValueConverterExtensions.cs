using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.Normalizers
{
    /// <summary>
    /// The forms in which 019's lookup placeholder calls a field value converter of
    /// ConverterTypes.LookupData (= ToRaw): it queues what the value needs from SharePoint, then
    /// gives the value's text.
    /// </summary>
    public static class SPFieldValueConverterExtensions
    {
        /// <summary>Queues the loads the value needs; true when the query must be run before GetFormattedValue.</summary>
        public static bool RetrieveDataFromSharePoint(this ISPFieldValueConverter converter, ClientContext context)
        {
            return converter.PrepareData(context);
        }

        /// <summary>The value's text, as the item's values are normalized for the expressions.</summary>
        public static string GetFormattedValue(this ISPFieldValueConverter converter)
        {
            return converter.Convert() as string;
        }
    }
}
