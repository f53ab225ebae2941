/*
 * Turns an SPFx app package into a deployable copy that carries partner-specific ids, a title and,
 * if supported, relocated script files. Callers set ProductId, SPFxAddinTitle and the component
 * ids through SetComponentId, then call AdaptAddin. AdaptAddin can provision script resources,
 * then fills the title placeholder, hides component features, rewrites every shipped id and
 * returns the new package bytes. Provisioning reads each component manifest, gathers script,
 * localization, chunk and optional deployment-manifest paths, and points the manifest at a new
 * base URL. It then downloads and uploads each distinct file through the abstract members that
 * subclasses implement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using zenririx.PartnerPortal.Shared.ServerUtilities;
using zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage;
using Newtonsoft.Json;



namespace zenririx.PartnerPortal.Shared.SPfx
{
    /// <summary>
    /// ListSolutionComponents pairs each component type with its unique name and shipped id.
    /// GetComponentId and SetComponentId read and write the ComponentId of these entries, and id
    /// mapping compares that value with OriginalComponentId.
    /// </summary>
    public abstract class SPFxSolutionBuilderBase : SPfxPackageBuilder
    {
        /// <summary>
        /// Gets a value indicating whether this component SharePoint solution supports provision script resources
        /// </summary>
        protected abstract bool SupportProvisionScriptResources { get; }

        /// <summary>
        /// Downloads the content of a component script resource
        /// </summary>
        protected abstract string DownloadComponentScriptResourceFile(string baseUrl, string scriptFilePath);

        /// <summary>
        /// Uploads a component script resource to its new location
        /// </summary>
        protected abstract void UploadComponentScriptResourceFile(string oldScriptFilePath, string oldScriptCode);


        /// <summary>
        /// Product Id
        /// </summary>
        public Guid ProductId { get; set; }

        /// <summary>
        /// Value for the "##TITLE##" placeholder in AdaptConfigurationFile.
        /// </summary>
        public string SPFxAddinTitle { get; set; }





        /// <summary>
        /// List of Solution Components
        /// </summary>
        protected List<ComponentBuildItem> ListSolutionComponents = new List<ComponentBuildItem>
        {
            new ComponentBuildItem(SPfxSolutionComponentType.SPfxCommandActions, Constants.SPfxCommandActions_AppUniqueName, Constants.SPfxCommandActions_ComponentId_Original),
            new ComponentBuildItem(SPfxSolutionComponentType.SkyForms, Constants.SkyForms_AppUniqueName, Constants.SkyForms_ComponentId_Original),
            new ComponentBuildItem(SPfxSolutionComponentType.SPFxFormCustomizer, Constants.SkyForms_FormCustomizer_AppUniqueName, Constants.SkyForms_FormCustomizer_ComponentId_Original),
            new ComponentBuildItem(SPfxSolutionComponentType.DataLookupField, Constants.DataLookupField_AppUniqueName, Constants.DataLookupField_ComponentId_Original),
            new ComponentBuildItem(SPfxSolutionComponentType.SPfxCommandActionsCustomizer, Constants.SPfxCommandActionsCustomizer_AppUniqueName, Constants.SPfxCommandActionsCustomizer_ComponentId_Original),
            new ComponentBuildItem(SPfxSolutionComponentType.SPFxActionButtons, Constants.SPFxActionButtons_AppUniqueName, Constants.SPFxActionButtons_ComponentId_Original),
            new ComponentBuildItem(SPfxSolutionComponentType.LegacyUISwitcher, Constants.LegacyUISwitcher_AppUniqueName, Constants.LegacyUISwitcher_ComponentId_Original),
            new ComponentBuildItem(SPfxSolutionComponentType.SPFxList, Constants.SPFxList_AppUniqueName, Constants.SPFxList_ComponentId_Original)
        };

        public SPFxSolutionBuilderBase(byte[] appBytes) : base(appBytes)
        {
        }


        public void SetComponentIdsDefault()
        {
        }


        /// <summary>
        ///  Get Component Id for a SPFx solution component type
        /// </summary>
        public Guid GetComponentId(SPfxSolutionComponentType componentType)
        {
            // Throws NullReferenceException when the type has no entry in ListSolutionComponents.
            var comp = GetComponentItem(componentType);
            return comp.ComponentId;
        }


        /// <summary>
        /// Set Component Id for a SPFx solution component
        /// </summary>
        public void SetComponentId(SPfxSolutionComponentType componentType, Guid componentId)
        {
            var comp = GetComponentItem(componentType);
            comp.ComponentId = componentId;
        }




        /// <summary>
        /// Process SPfx solution app file before deploy it
        /// </summary>
        public byte[] AdaptAddin(bool uploadDeploymentManifestJson = false)
        {
            // Provisioning and title adaptation run before ReplaceProductAndComponentIds, which
            // rewrites ids in all files. Until that call, manifest lookups use
            // OriginalComponentId.
            if (SupportProvisionScriptResources)
            {
                var newBaseUrl = NewModuleBaseUrl;
                ProvisionScriptResources(newBaseUrl, uploadDeploymentManifestJson);
            }
            AdaptConfigurationFile();
            HideComponentFeatures();
            // Throws when ProductId or any component id is still Guid.Empty, so the ids must be
            // set before this call.
            ReplaceProductAndComponentIds();
            return GetAllBytes();
        }


        /// <summary>
        /// Relative default location; SPfxSolutionBuilder overrides it with a server-relative
        /// scripts folder URL.
        /// </summary>
        protected virtual string NewModuleBaseUrl => "sbSolutionStudio/Scripts/CommandActions";



        public void ProvisionScriptResourcesIfNeeded(string newBaseUrl, bool includeDeploymnetManifestScript = false)
        {
            // Does nothing on builders whose SupportProvisionScriptResources is false, such as
            // SPfxSolutionBuilder.
            if(SupportProvisionScriptResources)
            {
                ProvisionScriptResources(newBaseUrl, includeDeploymnetManifestScript);
            }
        }

        /// <summary>
        /// Pairs a base URL with a resource path. Equality and hashing ignore case in both parts.
        /// </summary>
        private class AddinResourceItem
        {
            public string BaseUrl { get; set; }
            public string ResourcePath { get; set; }

            public override bool Equals(object obj)
            {
                if (!(obj is AddinResourceItem item))
                {
                    return false;
                }
                return string.Equals(this.BaseUrl, item.BaseUrl, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(this.ResourcePath, item.ResourcePath, StringComparison.OrdinalIgnoreCase);
            }

            public override int GetHashCode()
            {
                // A null part hashes to 0. XOR-ing the two hashes matches Equals, because strings
                // equal under OrdinalIgnoreCase give equal OrdinalIgnoreCase hashes.
                var hashCode1 = this.BaseUrl != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.BaseUrl) : 0;
                var hashCode2 = this.ResourcePath != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.ResourcePath) : 0;
                return hashCode1 ^ hashCode2;
            }
        }




        /// <summary>
        /// Collects resources across all components before moving any, so a file shared by several
        /// components is downloaded and uploaded once.
        /// </summary>
        private void ProvisionScriptResources(string newBaseUrl, bool includeDeploymnetManifestScript = false)
        {
            var scriptUrls = new Dictionary<string, AddinResourceItem>();


            // Rebuild each component bundle
            foreach (var component in ListSolutionComponents)
            {
                var componentManifestJson = "";
                // A manifest that cannot be read counts as absent, and that component is skipped
                // without error.
                try
                {
                    componentManifestJson = GetComponentManifestJson(component.OriginalComponentId, component.ComponentType);
                }
                catch (Exception)
                {
                }
                if (string.IsNullOrEmpty(componentManifestJson))
                    continue;

                // Collect scripts
                var parser = new SPfxComponentManifestParser(componentManifestJson);
                var originalBaseUrl = parser.GetModuleBaseUrl();
                var scriptResources = parser.GetAllScriptResources();
                // Chunk paths come first in the union. Union also removes exact duplicates but
                // keeps paths that differ only in case.
                var chrunkResources = GetChrunkModules(parser);
                if (chrunkResources.Any())
                {
                    scriptResources = chrunkResources.Union(scriptResources).ToList();
                }
                if(includeDeploymnetManifestScript)
                {
                    // May return "" when the component lists no script resources, and that value
                    // is then added to the list.
                    var deploymnetManifestResources = GetDeploymentManifestPath(parser);

                    scriptResources = scriptResources.Union(new [] {deploymnetManifestResources}).ToList();
                }

                // Collect scripts
                foreach (var scriptResource in scriptResources)
                {
                    // Lowercasing the "baseUrl-path" key makes later entries replace earlier ones
                    // that differ only in case. For example, "X/a.js" and "x/A.js" under one base
                    // URL are stored once.
                    scriptUrls[(originalBaseUrl + "-" + scriptResource).ToLower()] = new AddinResourceItem
                    {
                        BaseUrl = originalBaseUrl,
                        ResourcePath = scriptResource,
                    };
                }

                // Change component bundle and point its resources to the new SP location
                var newOriginalBaseUrl = parser.GetModuleBaseUrl();
                // Replaces the base URL text in this component's manifest file with newBaseUrl.
                // Downloads below still use the base URL recorded in each item.
                ChangeComponentModuleBaseUrl(newOriginalBaseUrl, newBaseUrl, component);
            }


            // Get all web resources and move to the new location
            foreach (var pair in scriptUrls)
            {
                var item = pair.Value;
                var content = DownloadComponentScriptResourceFile(item.BaseUrl, item.ResourcePath);
                // Content is read from the original location and uploaded under the same relative
                // path; the subclass decides where that path ends up.
                UploadComponentScriptResourceFile(item.ResourcePath, content);
            }
        }

        protected bool GetIsResourcesHostedInAppCatalog()
        {
            // Throws if the command-actions entry is missing from ListSolutionComponents.
            var component = ListSolutionComponents.First(c => c.OriginalComponentId == Constants.SPfxCommandActions_ComponentId_Original);
            var componentManifestJson = GetComponentManifestJson(component.OriginalComponentId, component.ComponentType);
            // True when the command-actions manifest contains the SPCLIENTSIDEASSETLIBRARY marker
            // in any letter case.
            var result = -1 != componentManifestJson.IndexOf("HTTPS://SPCLIENTSIDEASSETLIBRARY", StringComparison.OrdinalIgnoreCase);
            return result;
        }

        /// <summary>
        /// Builds the deployment-manifest.json path next to the first script resource.
        /// "dist/bundle.js" gives "dist/deployment-manifest.json", "bundle.js" gives
        /// "deployment-manifest.json", and no resources gives "".
        /// </summary>
        private string GetDeploymentManifestPath(SPfxComponentManifestParser parser)
        {
            var sourceDeploymentManifest = "";
            var originalBaseUrl = parser.GetModuleBaseUrl();
            var allScriptResources = parser.GetAllScriptResources();
            var scriptResource = allScriptResources.FirstOrDefault();
            if (scriptResource != null)
            {
                var resourceFolder = Path.GetDirectoryName(scriptResource);
                var resourcePath = $"deployment-manifest.json";

                if (!string.IsNullOrEmpty(resourceFolder))
                {
                    resourcePath = $"{resourceFolder.TrimEnd('/')}/{resourcePath}";
                }

                sourceDeploymentManifest = resourcePath ;
            }

            return sourceDeploymentManifest;
        }



        /// <summary>
        /// Downloads the component's deployment-manifest.json from the original base URL and
        /// returns the entries of its "Modules" value as extra script paths.
        /// </summary>
        private IList<string> GetChrunkModules(SPfxComponentManifestParser parser) 
        {
            var deploymentManifestScriptResources = new List<string>();
            var originalBaseUrl = parser.GetModuleBaseUrl();
            var sourceDeploymentManifest = GetDeploymentManifestPath(parser);

            if (! string.IsNullOrEmpty(sourceDeploymentManifest))
            {
                var deploymentManifest = "";
                // A manifest that cannot be downloaded yields an empty list, not an error.
                try
                {
                    deploymentManifest = DownloadComponentScriptResourceFile(originalBaseUrl, sourceDeploymentManifest);
                }
                catch (Exception)
                {
                }
                if (!string.IsNullOrEmpty(deploymentManifest))
                {

                    var result = JsonConvert.DeserializeObject<Dictionary<string, object>>(deploymentManifest);
                    if(null != result)
                    {
                        // Modules counts only when it can be enumerated; each entry's ToString
                        // text is taken as a path, and null or empty entries are dropped.
                        var modules = result["Modules"] as System.Collections.IEnumerable;
                        if (modules != null)
                        {
                            foreach (var module in modules)
                            {
                                string path = module?.ToString();
                                if (!string.IsNullOrEmpty(path))
                                {
                                    deploymentManifestScriptResources.Add(path);
                                }
                            }
                        }
                    }
                }
            }
            return deploymentManifestScriptResources;
        }


        private void ChangeComponentModuleBaseUrl(string originalBaseUrl, string newBaseUrl, ComponentBuildItem componentItem)
        {
            // One text mapping from the old base URL to the new one, applied to the component's
            // manifest file through the adapter.
            var mappings = new List<PlaceholderMapping>()
            {
                new PlaceholderMapping()
                {
                    Placeholder = originalBaseUrl,
                    Value = newBaseUrl,
                }
            };
            var filePath = GetComponentManifestFilePath(componentItem.OriginalComponentId, componentItem.ComponentType);
            this.Adapter.AdaptFile(filePath, mappings);
        }






        /// <summary>
        /// Virtual, so a subclass can send extra placeholder mappings to the configuration file.
        /// </summary>
        protected virtual void AdaptConfigurationFile()
        {
            var mappings = new List<PlaceholderMapping>
                {
                    new PlaceholderMapping() {Placeholder = "##TITLE##", Value = this.SPFxAddinTitle}
                };
            AdaptConfigurationFile(mappings);
        }



        /// <summary>
        /// Hides the features of six components. LegacyUISwitcher and the FormCustomizer are not
        /// among them.
        /// </summary>
        private void HideComponentFeatures()
        {
            HideFeature(Constants.SkyForms_ComponentId_Original);
            HideFeature(Constants.SPfxCommandActions_ComponentId_Original);
            HideFeature(Constants.SPfxCommandActionsCustomizer_ComponentId_Original);
            HideFeature(Constants.DataLookupField_ComponentId_Original);
            HideFeature(Constants.SPFxActionButtons_ComponentId_Original);
            HideFeature(Constants.SPFxList_ComponentId_Original);
        }

        /// <summary>
        /// Virtual step in AdaptAddin that applies the id mapping to every file in the package.
        /// </summary>
        protected virtual void ReplaceProductAndComponentIds()
        {
            var replaceMappings = BuildProductAndComponentIdsMapping();
            ReplaceInAllFiles(replaceMappings);
        }






        /// <summary>
        /// Builds mappings that turn shipped ids into configured ids, product first and then
        /// components in list order, using lowercase "D" text. Ids left unchanged get no mapping,
        /// so if nothing changed the result is empty. The subclass also applies these mappings to
        /// uploaded script code and paths.
        /// </summary>
        protected List<PlaceholderMapping> BuildProductAndComponentIdsMapping()
        {
            // Validate
            if (ProductId == Guid.Empty)
            {
                throw new Exception("ProductId should not be empty");
            }
            // Reports the first component, in list order, whose ComponentId is still empty.
            var comp = ListSolutionComponents.Where(pair => pair.ComponentId == Guid.Empty).FirstOrDefault();
            if (comp != null)
            {
                throw new Exception($"{comp.ComponentType} Component Id should not be empty.");
            }

            var mappings = new List<PlaceholderMapping>();

            // Build Product Id
            if (Constants.SPfxSolution_ProductId_Original != ProductId)
            {
                mappings.Add(new PlaceholderMapping
                {
                    Placeholder = Constants.SPfxSolution_ProductId_Original.ToString("D").ToLower(),
                    Value = ProductId.ToString("D").ToLower()
                });
            }


            // Build Ids
            ListSolutionComponents.ForEach(component =>
            {
                // Equal ids are skipped, so an entry whose id was never changed adds no mapping.
                if (component.OriginalComponentId != component.ComponentId)
                {
                    var mapping = new PlaceholderMapping
                    {
                        Placeholder = component.OriginalComponentId.ToString("D").ToLower(),
                        Value = component.ComponentId.ToString("D").ToLower(),
                    };
                    mappings.Add(mapping);
                }
            });
            return mappings;
        }








        /// <summary>
        /// Looks up the first entry of the given type and throws NullReferenceException with the
        /// type name when none exists.
        /// </summary>
        private ComponentBuildItem GetComponentItem(SPfxSolutionComponentType componentType)
        {
            var componentItem = ListSolutionComponents.FirstOrDefault(item => item.ComponentType == componentType);
            if (null == componentItem)
            {
                throw new NullReferenceException($"{componentType} does not exist.");
            }
            return componentItem;
        }



    }
}
