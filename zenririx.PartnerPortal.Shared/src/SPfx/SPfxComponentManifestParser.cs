/*
 * Reads an SPFx component manifest given as JSON text and lists the script file paths its loader
 * configuration refers to. The JSON is parsed on first use and kept, and the list of all script
 * resources is built once and cached. GetModuleBaseUrl returns the first internal module base URL,
 * which the builders use as the origin for downloads and as the text to replace.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace zenririx.PartnerPortal.Shared.SPfx
{
    public class SPfxComponentManifestParser
    {
        public string Content { get; }
        public JObject _componentJObject;
        private List<string> _allScriptResources;

        public SPfxComponentManifestParser(string manifestJson)
        {
            Content = manifestJson;
        }

        public JObject ComponentJObject
        {
            get
            {
                // Parsing is deferred until first access and then reused, so later changes to
                // Content could not take effect; Content is get-only anyway.
                if (null == _componentJObject)
                {
                    _componentJObject = (JObject)JsonConvert.DeserializeObject(Content);
                }
                return _componentJObject;
            }
        }

        public List<string> GetAllScriptResources()
        {
            if (null == _allScriptResources)
            {
                // Union keeps first-seen order (script paths, then localization, then component
                // failover paths) and removes exact duplicates. Null and empty paths are dropped.
                _allScriptResources = GetScriptResources()
                    .Union(GetLocalizationResources())
                    .Union(GetInternalComponentsScriptResources())
                    .Where(path => !string.IsNullOrEmpty(path)).ToList();
            }
            return _allScriptResources;
        }



        public string GetModuleBaseUrl()
        {
            // Takes the first element of the internalModuleBaseUrls array under loaderConfig.
            return (string)ComponentJObject.SelectToken("loaderConfig.internalModuleBaseUrls").FirstOrDefault();
        }


        private IEnumerable<string> GetScriptResources()
        {
            // Recursive descent finds every entry under scriptResources whose type is 'path' and
            // takes its path value.
            var scriptResources = ComponentJObject
                .SelectTokens("loaderConfig.scriptResources..[?(@.type == 'path')].path")
                .Select(p => (string)p);
            return scriptResources;
        }

        private IEnumerable<string> GetLocalizationResources()
        {
            // Collects the default path of each 'localizedPath' entry.
            var localizationResources = ComponentJObject
                .SelectTokens("loaderConfig..[?(@.type == 'localizedPath')].defaultPath")
                .Select(p => (string)p);
            // Collects every non-null value in the per-locale paths of the same entries.
            var localizationResources2 = ComponentJObject
                .SelectTokens("loaderConfig..[?(@.type == 'localizedPath')].paths[?(@)]")
                .Select(p => (string)p);
            return localizationResources.Union(localizationResources2);
        }

        private IEnumerable<string> GetInternalComponentsScriptResources()
        {
            // Failover paths of 'component' entries anywhere under loaderConfig.
            var localizationResources = ComponentJObject
                .SelectTokens("loaderConfig..[?(@.type == 'component')].failoverPath")
                .Select(p => (string)p);
            return localizationResources;
        }







    }
}
