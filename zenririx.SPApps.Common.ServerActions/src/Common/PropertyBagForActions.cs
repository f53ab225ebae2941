using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;

// Members the "add property bag value" action calls on 015's WebDataProvider and on the web's
// property bag (PropertyValues): reading the bag, saving it, marking a key as indexed.
namespace zenririx.CSOM.Extensions
{
    public static class PropertyBagForActions
    {
        /// <summary>SharePoint's property holding the indexed keys: each key's UTF-16 bytes in base64, each followed by '|'.</summary>
        const string IndexedKeysProperty = "vti_indexedpropertykeys";

        /// <summary>The property bag of the provider's web, loaded.</summary>
        public static Task<PropertyValues> GetPropertyBagValuesAsync(this WebDataProvider provider)
        {
            return Task.Run(() => provider.GetWebProperty(w => w.AllProperties).AllProperties);
        }

        /// <summary>Saves the changes made to the web's property bag.</summary>
        public static void SetPropertyBagValues(this WebDataProvider provider, PropertyValues values)
        {
            var web = provider.GetWebProperty();
            web.Update();
            values.Context.ExecuteQueryRetry();
        }

        /// <summary>Adds the key to the bag's indexed keys, when it is not there yet.</summary>
        public static void AddIndexedPropertyKey(this PropertyValues values, string key)
        {
            var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(key));
            var indexed = values.FieldValueExists(IndexedKeysProperty) ? values[IndexedKeysProperty]?.ToString() ?? "" : "";
            if (!indexed.Split('|').Contains(encoded))
            {
                values[IndexedKeysProperty] = indexed + encoded + "|";
            }
        }
    }
}
