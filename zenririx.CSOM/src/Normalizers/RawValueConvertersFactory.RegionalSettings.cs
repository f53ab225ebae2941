using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.Normalizers
{
    public partial class RawValueConvertersFactory
    {
        /// <summary>
        /// Loads the web's regional settings that the culture is built from.
        /// </summary>
        private void LoadRegionalSettings(ClientContext context)
        {
            RegionalSettings regionalSettings = context.Web.RegionalSettings;
            context.Load(regionalSettings,
                r => r.DecimalSeparator,
                r => r.ThousandSeparator,
                r => r.DateFormat,
                r => r.DateSeparator);
            context.ExecuteQuery();
        }
    }
}
