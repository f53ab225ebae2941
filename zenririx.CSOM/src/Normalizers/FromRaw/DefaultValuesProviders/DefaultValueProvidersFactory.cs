/*
 * Finds the fallback-value provider for a field type name by reflection and creates a new instance
 * of the first matching type on each call.
 */
using System;
using System.Linq;
using System.Reflection;

namespace zenririx.CSOM.Normalizers.FromRaw.DefaultValuesProviders {
    public class DefaultValueProvidersFactory {
        public DefaultValueProvidersFactory() {
        }

        public IDefaultValueProvider GetDefaultValueProvider(string fieldType) {
            var iConvert = typeof(IDefaultValueProvider);
            foreach (var t in Assembly.GetExecutingAssembly().GetTypes().Where(p => p.GetInterfaces().Contains(iConvert))) {
                var attrs = t.GetCustomAttributes(typeof(SPFieldValueTypeAttribute), false).OfType<SPFieldValueTypeAttribute>();
                // Matching is exact and case-sensitive: "lookup" finds nothing, while "Lookup"
                // finds LookupDefaultValueProvider.
                if (attrs.Any(p => p.SPFieldValueType == fieldType)) {
                    return (IDefaultValueProvider)Activator.CreateInstance(t);
                }
            }

            // An unknown type name yields null.
            return null;
        }
    }
}
