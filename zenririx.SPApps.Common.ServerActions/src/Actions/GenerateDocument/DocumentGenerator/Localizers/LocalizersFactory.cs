/*
 * Chooses a string localizer for a document value and supplies it with the SharePoint web's
 * culture. GetLocalizerAsync maps DateTime values to DateTimeLocalizer and double values to
 * NumberLocalizer, then builds the localizer by reflection. The culture comes from the web's
 * regional settings LocaleId. Those settings are loaded from the server only if reading them
 * throws, and the result is cached for the factory's lifetime.
 */
using System;
using System.Globalization;
using Microsoft.SharePoint.Client;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Localizers
{
    /// <summary>
    /// Creates and return localizer objects
    /// </summary>
    public class LocalizersFactory
    {
        /// <summary>
        /// Stays null until the first localizer is built, then holds the web's culture for every
        /// later call on this instance.
        /// </summary>
        private CultureInfo culture;

        public LocalizersFactory(ClientContext context)
        {
            this.Context = context;
        }

        public ClientContext Context { get; }

        /// <summary>
        /// Only the first call that reaches the null check runs the server lookup; later calls
        /// return the cached culture.
        /// </summary>
        private async Task<CultureInfo> GetCultureAsync()
        {
            if (culture == null)
            {
                var cultureInfo = await this.GetCultureFromContextAsync(this.Context);
                culture = cultureInfo;
            }

            return culture;
        }

        public async Task<ILocalizer> GetLocalizerAsync(object value)
        {
            // A boxed DateTime? is either a boxed DateTime or null, so a null value never matches
            // here or in the double branch.
            if (value is DateTime || value is DateTime?)
            {
                return await CreateLocalizerAsync(typeof(DateTimeLocalizer), value);
            }
            else if (value is double || value is double?)
            {
                return await CreateLocalizerAsync(typeof(NumberLocalizer), value);
            }
            else
            {
                // Null, int, decimal, string and any other type get no localizer.
                return null;
            }
        }

        private async Task<ILocalizer> CreateLocalizerAsync(Type type, object value)
        {
            // value.GetType() gives DateTime or double for the values passed in, so this selects
            // the non-nullable constructor taking that type and a CultureInfo.
            var constructor = type.GetConstructor(new System.Type[] { value.GetType(), typeof(CultureInfo) });
            if (constructor != null)
            {
                // The culture is fetched only once a matching constructor exists, so an unmatched
                // type never triggers the server query.
                var culture = await this.GetCultureAsync();
                return (ILocalizer)constructor.Invoke(new object[] { value, culture });
            }
            else
            {
                return null;
            }
        }

        private async Task<CultureInfo> GetCultureFromContextAsync(ClientContext clientContext)
        {
            await EnsureWebRegionalSettingsAsync(clientContext);
            // LocaleId is a Windows locale identifier, cast to int to build the CultureInfo from
            // it.
            return new CultureInfo((int)clientContext.Web.RegionalSettings.LocaleId);
        }

        private async Task EnsureWebRegionalSettingsAsync(ClientContext clientContext)
        {
            // Reading a regional settings property that was never loaded throws, and that
            // exception decides whether a server round trip is needed.
            try
            {
                // If this is already initialized there is nothing to do
                _ = clientContext.Web.RegionalSettings.LocaleId;
            }
            catch
            {
                // Regional settings not loaded, need to initialize
                clientContext.Load(clientContext.Web.RegionalSettings);
                // Loads the regional settings with retries, after which LocaleId can be read.
                await clientContext.ExecuteQueryRetryAsync();
            }
        }
    }
}
