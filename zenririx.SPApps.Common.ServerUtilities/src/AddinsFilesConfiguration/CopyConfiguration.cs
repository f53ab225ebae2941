/*
 * Describes one copy step for XmlSerializer. The source folder, the target folder and the CDN flag
 * are attributes, while the folders and files to copy are wrapped lists of Folder and File
 * elements.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.ServerUtilities.AddinsFilesConfiguration
{
    /// <summary>
    /// Describes which folders or files should be copied	   
    /// </summary>
    public class CopyConfiguration
    {
        public CopyConfiguration()
        {
            Folders = new List<FolderConfiguration>();
            Files = new List<FileConfiguration>();
        }

        [XmlAttribute]
        public string SourceFolderName { get; set; }

        [XmlAttribute]
        public string TargetFolder { get; set; }

        [XmlArrayItem("Folder")]
        public List<FolderConfiguration> Folders { get; set; }

        [XmlArrayItem("File")]
        public List<FileConfiguration> Files { get; set; }

        /// <summary>
        /// A missing attribute leaves this false.
        /// </summary>
        [XmlAttribute]
        public bool CopyToCDN { get; set; }
    }
}
