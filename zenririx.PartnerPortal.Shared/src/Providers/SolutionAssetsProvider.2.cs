/*
 * Keeps the assets of every solution in one JSON document, stored in the web property bag under
 * sb_solutionassets. Load reads the whole document and picks the entry for the provider's
 * SolutionId. Save reads it again, replaces or appends that entry, and writes the whole document
 * back, so each save costs two round trips.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using zenririx.PartnerPortal.Shared.Entities.Assets;
using System;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.Providers
{
    public class SolutionAssetsProvider
    {
        public Guid SolutionId
        {
            get;
            private set;
        }


        public ClientContext Context { get; private set; }

        private Web Web
        {
            get
            {
                // Null when the provider was built without a context.
                return Context?.Web;
            }
        }

        public SolutionAssetsProvider(ClientContext context, Guid solutionId)
        {
            Context = context;
            SolutionId = solutionId;
        }


        public SolutionAssets Load()
        {
            return LoadAll().FirstOrDefault(s => s.SolutionId == SolutionId);
        }

        public void Save(SolutionAssets solutionAssets)
        {
            var allAssets = LoadAll();
            // Matching uses the provider's SolutionId, not the SolutionId inside the passed
            // object. An object carrying a different id therefore still replaces this provider's
            // entry.
            int assetIndex = allAssets.FindIndex(a => a.SolutionId == SolutionId);
            if (0 <= assetIndex)
            {
                allAssets[assetIndex] = solutionAssets;
            }
            else
            {
                allAssets.Add(solutionAssets);
            }
            SaveAll(allAssets);
        }

        private GlobalAssets LoadAll()
        {
            GlobalAssets assets = null;            
            
            Context.Load(Web, w => w.AllProperties);
            Context.ExecuteQueryRetry();

            object propertyValue;
            if (Web.AllProperties.FieldValues.TryGetValue("sb_solutionassets", out propertyValue))
            {
                var str = propertyValue as string;
                if (!String.IsNullOrEmpty(str))
                {
                    var jsonSettings = GetSerializeSettings();
                    assets = JsonConvert.DeserializeObject<GlobalAssets>(str, jsonSettings);
                }
            }
            // A missing property, an empty string or a JSON null all give an empty collection, so
            // Load then returns null and Save appends.
            if (assets == null)
            {
                assets = new GlobalAssets();
            }
            return assets;
        }

        private void SaveAll(GlobalAssets globalAssets)
        {
            JsonSerializerSettings settings = GetSerializeSettings();
            string serializedAssets = JsonConvert.SerializeObject(globalAssets, settings);
            Web.AllProperties["sb_solutionassets"] = serializedAssets;
            Web.Update();
            Context.ExecuteQueryRetry();
        }

        private static JsonSerializerSettings GetSerializeSettings()
        {
            // Property names are camel-cased and null values are omitted. LoadAll reads with the
            // same settings, so the names round-trip.
            return new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
        }
    }
}
