/*
 * Join row that links one CalculatedExpression, through CalculatedExpressionId, to one Action.
 * Each link has its own Id, so one expression can own several queued actions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression
{
    public class CalculatedExpressionAction : IManyToManyActionProvider
    {
        [Key]
        public int Id { get; set; }

        public int CalculatedExpressionId { get; set; }
        [ForeignKey(nameof(CalculatedExpressionId))]
        public CalculatedExpression Expression { get; set; }

        public int ActionId { get; set; }
        [ForeignKey(nameof(ActionId))]
        public Action Action { get; set; }
    }
}
