/*
 * Join row that links one MetadataInheritance to one Action by foreign keys. Each link has its own
 * Id, so one calculation can hold several queued actions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance
{
    public class MetadataInheritanceAction : IManyToManyActionProvider
    {
        [Key]
        public int Id { get; set; }

        public int MetadataInheritanceId { get; set; }
        [ForeignKey(nameof(MetadataInheritanceId))]
        public MetadataInheritance MetadataInheritance { get; set; }

        public int ActionId { get; set; }
        [ForeignKey(nameof(ActionId))]
        public Action Action { get; set; }
    }
}
