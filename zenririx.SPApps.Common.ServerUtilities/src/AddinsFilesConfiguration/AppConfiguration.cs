/*
 * Maps an app's copy settings to XML: an app name plus a list of CopyConfiguration entries saying
 * what to copy and where.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.ServerUtilities.AddinsFilesConfiguration
{
    /// <summary>
    /// This class represents an App's copy configuration
    /// which allows it to specify the folders and files
    /// that should be copied
    /// </summary>
    [Serializable]
    public class AppConfiguration
    {
        public AppConfiguration()
        {
            CopyConfigurations = new List<CopyConfiguration>();
        }

        public string AppName { get; set; }

        /// <summary>
        /// Each entry is written as a repeated CopyConfiguration element with no wrapping element;
        /// because the constructor creates the list, it is empty rather than null when none appear.
        /// </summary>
        [XmlElement("CopyConfiguration")]
        public List<CopyConfiguration> CopyConfigurations { get; set; }
    }
}
