/*
 * Join row that links one TriggeredAction to one Action by foreign keys. Each link has its own Id,
 * so one triggered action can own several queued actions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions
{
    public class TriggeredActionAction : IManyToManyActionProvider
    {
        [Key]
        public int Id { get; set; }

        public int TriggeredActionId { get; set; }
        [ForeignKey(nameof(TriggeredActionId))]
        public TriggeredAction TriggeredAction { get; set; }

        public int ActionId { get; set; }
        [ForeignKey(nameof(ActionId))]
        public Action Action { get; set; }

    }
}
