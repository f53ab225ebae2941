/*
 * Serializable description of one aggregation accelerator. It holds source and target list and
 * column details as XML attributes, plus a function id, a filter and the relationship between
 * source and target items.
 */
using zenririx.Common.ServiceData.Calculations;
using System;
using System.Xml.Serialization;

namespace zenririx.SPNotifications.API.Transfer.Models
{
	public class AggregationTransfer : BaseTransferModel, ITargetListContainer, ITargetableConfiguration, ISourceListContainer, ITargetFieldContainer
	{
		[XmlAttribute]
		public string TargetListUrl { get; set; }

		[XmlAttribute]
		public Guid TargetListId { get; set; }

		[XmlAttribute]
		public string TargetColumnName { get; set; }

		[XmlAttribute]
		public string SourceListUrl { get; set; }

		[XmlAttribute]
		public Guid SourceListId { get; set; }

		[XmlAttribute]
		public string SourceColumnName { get; set; }

		[XmlAttribute]
		public string SourceColumnType { get; set; }

		[XmlAttribute]
		public int FunctionId { get; set; }

		[XmlAttribute]
		public string Filter { get; set; }

		[XmlAttribute]
		public string SourceLookupColumnName { get; set; }

		[XmlAttribute]
		public bool IncrementVersion { get; set; }

		[XmlIgnore]
		private RelationshipMode _relationship;

		[XmlAttribute]
		public RelationshipMode Relationship
		{
			get
			{
				// If Relationship was never set and SourceLookupColumnName is empty, the getter
				// returns SameItem. Once a lookup column name is present, the stored value is
				// returned, which may be NotSet.
				if (_relationship == RelationshipMode.NotSet &&
					string.IsNullOrEmpty(SourceLookupColumnName))
				{
					return RelationshipMode.SameItem;

				}
				else
				{
					return _relationship;
				}
			}
			set
			{
				_relationship = value;
			}
		}
	}
}
