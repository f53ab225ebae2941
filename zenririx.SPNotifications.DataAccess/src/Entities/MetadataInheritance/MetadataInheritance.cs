/*
 * Configures a metadata inheritance calculation between source and target lists. It adds the
 * target lookup column, a relationship mode and optional references to source and target change
 * log columns. The constructor sets the unmapped Type, so each instance is tagged.
 */
using System.ComponentModel.DataAnnotations.Schema;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance
{
    public class MetadataInheritance : ListsContainerBase
    {
        public MetadataInheritance()
            : base()
        {
            this.Type = CalculationType.MetadataInheritance;
        }

        public string TargetLookupColumnName { get; set; }

        public int? SourceChangeLogColumnRefId { get; set; }
        [ForeignKey(nameof(SourceChangeLogColumnRefId))]
        public ChangeLogColumnReference SourceChangeLogColumnRef { get; set; }

        public int? TargetChangeLogColumnRefId { get; set; }
        [ForeignKey(nameof(TargetChangeLogColumnRefId))]
        public ChangeLogColumnReference TargetChangeLogColumnRef { get; set; }
        public RelationshipMode Relationship { get; set; }
    }
}
