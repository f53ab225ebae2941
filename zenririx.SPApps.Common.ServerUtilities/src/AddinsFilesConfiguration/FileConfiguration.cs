/*
 * Names a single file to copy; XmlSerializer reads its Name attribute and needs the parameterless
 * constructor to create it.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.ServerUtilities.AddinsFilesConfiguration
{
    /// <summary>
    /// Represents a file that needs to be copied
    /// </summary>
    [Serializable]
    public class FileConfiguration
    {
        public FileConfiguration()
        { }

        [XmlAttribute]
        public string Name { get; set; }
    }
}
