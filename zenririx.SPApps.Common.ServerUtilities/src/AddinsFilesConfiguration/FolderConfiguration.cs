/*
 * Names a single folder to copy through one Name XML attribute; the empty constructor lets
 * XmlSerializer create instances.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.ServerUtilities.AddinsFilesConfiguration
{
    /// <summary>
    /// Represents a folder that needs to be copied
    /// </summary>
    [Serializable]
    public class FolderConfiguration
    {
        public FolderConfiguration()
        { }
        [XmlAttribute]
        public string Name { get; set; }
    }
}
