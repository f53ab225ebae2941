using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using zenririx.PartnerPortal.Shared.SPfx;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage
{
    /// <summary>
    /// Exposes the edits the builders make to an app package zip, reading and changing entries
    /// through Adapter.
    /// </summary>
    public class SPfxPackageBuilder : IDisposable
    {
        /// <summary>
        /// Entry lookups ignore case, so differently cased manifest names still match.
        /// </summary>
        private const string AppManifestFileName = "AppManifest.xml";

        private Adapter _packageAdapter;

        protected Adapter Adapter
        {
            get { return this._packageAdapter; }
        }

        public SPfxPackageBuilder(byte[] appBytes)
        {
            this._packageAdapter = new Adapter(appBytes);
        }

        /// <summary>
        /// Rewinds the stream, because the finished archive leaves its position at the end. Once
        /// this is called no further edits can be made through this builder.
        /// </summary>
        public Stream GetStream()
        {
            Stream stream = this._packageAdapter.GetStream();
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public byte[] GetAllBytes()
        {
            var readStream = this.GetStream();

            using (var ms = new MemoryStream())
            {
                readStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns true only when the attribute equals "true" in any letter case. For example,
        /// "True" gives true, while "1", an empty value or a missing attribute gives false.
        /// </summary>
        public bool GetSkipFeatureDeploymentFlag()
        {
            bool skipFeatureDeployment = false;
            var attribute = GetAppConfiguration().Root.Attribute("SkipFeatureDeployment");
            if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
            {
                skipFeatureDeployment = string.Equals(attribute.Value, "true", StringComparison.OrdinalIgnoreCase);
            }

            return skipFeatureDeployment;
        }

        public void Dispose()
        {
            this._packageAdapter.Dispose();
        }

        protected void AdaptConfigurationFile(List<PlaceholderMapping> mappings)
        {
            this._packageAdapter.AdaptFile(AppManifestFileName, mappings);
        }

        /// <summary>
        /// The manifest is parsed again on each call, so changes written earlier are visible.
        /// </summary>
        protected XDocument GetAppConfiguration()
        {
            return XDocument.Parse(this._packageAdapter.ReadFileContent(AppManifestFileName));
        }

        protected void HideFeature(Guid featureId)
        {
            // Builds the file name from the lower-case hyphenated GUID with no braces, for example
            // Feature_0f1e....xml.
            var fileName = $"Feature_{featureId.ToString("D").ToLower()}.xml";
            var content = "";
            // A failed read leaves content empty, so a missing feature file is passed over without
            // changes.
            try
            {
                content = this._packageAdapter.ReadFileContent(fileName);
            }
            catch (Exception)
            {
            }

            if (!string.IsNullOrEmpty(content))
            {
                // The match is exact and case-sensitive, so a Hidden attribute written in any
                // other form is left as it is.
                var hiddenContent = content.Replace("Hidden=\"FALSE\"", "Hidden=\"TRUE\"");
                // The entry is rewritten only when the text actually changed.
                if (content != hiddenContent)
                {
                    this._packageAdapter.WriteFileContent(fileName, hiddenContent);
                }
            }
        }

        public string GetAppVersion()
        {
            // Reads the Version attribute of the manifest root. A missing attribute throws.
            return GetAppConfiguration().Root.Attribute("Version").Value;
        }

        protected void ReplaceInAllFiles(List<PlaceholderMapping> mappings)
        {
            this._packageAdapter.ChangeInAllFiles(mappings);
        }

        public string GetComponentManifestJson(Guid componentId, SPfxSolutionComponentType componentType)
        {
            var filePath = GetComponentManifestFilePath(componentId, componentType);
            var document = XDocument.Parse(this._packageAdapter.ReadFileContent(filePath));
            // Only direct children of the root are searched. Ids are compared as Guid values, so
            // differences in letter case or formatting between the Id text and componentId do not
            // matter. An element without an Id attribute throws.
            var component = document.Root.Elements().FirstOrDefault(element =>
                element.Name.LocalName == "ClientSideComponent" && new Guid(element.Attribute("Id").Value) == componentId);

            if (component == null)
            {
                throw new Exception($"Cannot find component by '{componentId}' id.");
            }

            return component.Attribute("ComponentManifest").Value;
        }

        protected static string GetComponentManifestFilePath(Guid componentId, SPfxSolutionComponentType componentType)
        {
            switch (componentType)
            {
                // SPFxActionButtons and SPFxList read a WebPart file, and every other component
                // type reads an Extension file. Both sit in a folder named after the lower-case
                // GUID.
                case SPfxSolutionComponentType.SPFxActionButtons:
                case SPfxSolutionComponentType.SPFxList:
                    return $"{componentId}/WebPart_{componentId}.xml";
                default:
                    return $"{componentId}/Extension_{componentId}.xml";
            }
        }
    }
}
