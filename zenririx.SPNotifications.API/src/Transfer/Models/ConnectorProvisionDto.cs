/*
 * Defines a connector provisioning payload that can be written as XML or JSON. The root carries
 * the version, tenant and export time, and holds a list of connector entries. Scalar values are
 * written as XML attributes on their element rather than as child elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    // XML-Serialisierung: Wurzelelement <ConnectorProvision>, Connectors -> <Connectors>/<Connector>
    [XmlRoot("ConnectorProvision")]
    public class ConnectorProvisionDto
    {
        /// <summary>
        /// The constructor stamps this value into PayloadVersion. A new payload therefore reports
        /// version 1, and so does a deserialized one whose source lacks the attribute.
        /// </summary>
        public const int CurrentPayloadVersion = 1;

        [XmlAttribute]
        public int PayloadVersion { get; set; }

        [XmlAttribute]
        public string BackendVersion { get; set; }

        [XmlAttribute]
        public Guid TenantId { get; set; }

        [XmlAttribute]
        public DateTime ExportedUtc { get; set; }

        // JSON -> list<ConnectorProvisionEntry>; XML -> <Connectors>
        [XmlArray("Connectors")]
        [XmlArrayItem("Connector")]
        [JsonProperty("Connectors")]
        public List<ConnectorProvisionEntry> Connectors { get; set; }

        public ConnectorProvisionDto()
        {
            PayloadVersion = CurrentPayloadVersion;
            // The list starts empty rather than null, so entries can be added right after
            // construction.
            Connectors = new List<ConnectorProvisionEntry>();
        }
    }

    public class ConnectorProvisionEntry
    {
        [XmlAttribute]
        public string ConnectorName { get; set; }

        [XmlAttribute]
        public Guid SolutionId { get; set; }

        [XmlAttribute]
        public bool IsSolutionRelated { get; set; }

        [XmlAttribute]
        public string TenantUrl { get; set; }

        // Stored as string to allow flexible structure per connector type.
        public string DataJSON { get; set; }
    }
}
