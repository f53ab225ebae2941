/*
 * Defines a site transfer payload that can be written as XML or JSON. The root carries the
 * version, tenant, site, export time and a secrets flag, and holds a mixed list of configuration
 * models. For XML, each configuration's concrete type chooses its element name. The five mapped
 * types are aggregation, metadata inheritance, calculated expression, scheduled action and
 * triggered action. The XML serializer cannot write any other derived type in that list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    // XML-Serialisierung: Wurzelelement <SiteTransfer>, Configurations -> <Configurations>
    [XmlRoot("SiteTransfer")]
    public class SiteTransferDto
    {
        /// <summary>
        /// The constructor stamps this value, so new site exports report version 2, separate from
        /// the connector payload's version 1.
        /// </summary>
        public const int CurrentPayloadVersion = 2;

        [XmlAttribute]
        public int PayloadVersion { get; set; }

        [XmlAttribute]
        public string BackendVersion { get; set; }

        [XmlAttribute]
        public Guid TenantId { get; set; }

        [XmlAttribute]
        public string SiteUrl { get; set; }

        [XmlAttribute]
        public DateTime ExportedUtc { get; set; }

        [XmlAttribute]
        public bool ContainsSecrets { get; set; }

        // JSON -> list<BaseTransferModel>; XML -> <Configurations>
        [XmlArray("Configurations")]
        [XmlArrayItem("Aggregation", typeof(AggregationTransfer))]
        [XmlArrayItem("MetadataInheritance", typeof(MetadataInheritanceTransfer))]
        [XmlArrayItem("CalculatedExpression", typeof(CalculatedExpressionsTransfer))]
        [XmlArrayItem("ScheduledAction", typeof(ScheduledActionTransfer))]
        [XmlArrayItem("TriggeredAction", typeof(TriggeredActionTransfer))]
        [JsonProperty("Configurations")]
        public List<BaseTransferModel> Configurations { get; set; }

        public SiteTransferDto()
        {
            PayloadVersion = CurrentPayloadVersion;
            // The list begins empty rather than null, so configurations can be added straight
            // after construction.
            Configurations = new List<BaseTransferModel>();
        }
    }
}
