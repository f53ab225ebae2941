/*
 * Root object of the accelerators configuration document, written to XML as
 * BackgroundAcceleratorsConfiguration or to JSON. In XML, each transfer becomes an element named
 * after its concrete type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace zenririx.SPNotifications.API.Transfer.Models
{
	[XmlRoot("BackgroundAcceleratorsConfiguration")]
	public class TransfersDto
	{
		[XmlArray("Accelerators")]
		[XmlArrayItem("Aggregation", typeof(AggregationTransfer))]
		[XmlArrayItem("MetadataInheritance", typeof(MetadataInheritanceTransfer))]
		[XmlArrayItem("CalculatedExpression", typeof(CalculatedExpressionsTransfer))]
		[XmlArrayItem("ScheduledAction", typeof(ScheduledActionTransfer))]
		[XmlArrayItem("TriggeredAction", typeof(TriggeredActionTransfer))]
		[JsonProperty("Accelerators")]
		public List<BaseTransferModel> Transfers { get; set; }

		[XmlAttribute("BackendVersion")]
		public string BackendVersion { get; set; }

		/// <summary>
		/// The list starts empty, so a document with no accelerators still has a usable collection.
		/// </summary>
		public TransfersDto()
		{
			Transfers = new List<BaseTransferModel>();
		}
	}
}
