/*
 * Serializable description of one calculated-expression accelerator: the expression text and the
 * target list and column it writes to, all as XML attributes. Unlike the aggregation and
 * inheritance models, it has no source list.
 */
using zenririx.Common.ServiceData.Calculations;
using System;
using System.Xml.Serialization;

namespace zenririx.SPNotifications.API.Transfer.Models
{
	public class CalculatedExpressionsTransfer : BaseTransferModel, ITargetListContainer,  ITargetableConfiguration, ITargetFieldContainer
	{
		[XmlAttribute]
		public string Expression { get; set; }

		[XmlAttribute]
		public string TargetColumnName { get; set; }

		[XmlAttribute]
		public string TargetColumnType { get; set; }

		[XmlAttribute]
		public Guid TargetListId { get; set; }

		[XmlAttribute]
		public string TargetListUrl { get; set; }

		[XmlAttribute]
		public bool IncrementVersion { get; set; }
	}
}
