/*
 * Serializable description of one metadata-inheritance accelerator, with source and target list
 * and column details as XML attributes. Its Relationship property works like the aggregation one
 * but depends on the target lookup column instead.
 */
using zenririx.Common.ServiceData.Calculations;
using System;
using System.Xml.Serialization;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    public class MetadataInheritanceTransfer : BaseTransferModel, ITargetListContainer, ITargetableConfiguration, ISourceListContainer, ITargetFieldContainer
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
		public string TargetLookupColumnName { get; set; }

		[XmlAttribute]
		public bool IncrementVersion { get; set; }

		[XmlIgnore]
		private RelationshipMode _relationship;

		[XmlAttribute]
		public RelationshipMode Relationship
		{
			get
			{
				// If no mode was set and TargetLookupColumnName is empty, the getter returns
				// SameItem. When a target lookup column is named, the stored value is returned,
				// which may be NotSet.
				if (_relationship == RelationshipMode.NotSet &&
					string.IsNullOrEmpty(TargetLookupColumnName))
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
