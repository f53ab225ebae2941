/*
 * Configures a calculated-expression calculation that writes into a target list column, with its
 * own target list and column fields. The constructor sets the unmapped Type, so each instance is
 * tagged as a calculated expression. TargetListUrl, TargetListId and TargetColumnName are indexed
 * for lookups by target.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.Entities;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression
{
    public class CalculatedExpression : zenririx.SPNotifications.Entities.ExpressionBase,
        ITargetListContainer,
        ITargetableConfiguration,
        ITargetFieldContainer
    {
        public CalculatedExpression()
        {
            this.Type = CalculationType.CalculatedExpression;
        }

        [Required]
        [Index]
        [MaxLength(256)]
        public string TargetListUrl { get; set; }

        [Required]
        [Index]
        public System.Guid TargetListId { get; set; }

        [Index]
        [MaxLength(256)]
        public string TargetColumnName { get; set; }

        [MaxLength(256)]
        public string TargetColumnType { get; set; }

        public string TargetColumnData { get; set; }

        /// <summary>
        /// Pairs with ChangeLogColumnReference.CalculatedExpressions; the two collections form a
        /// many-to-many link between expressions and the change log columns they use.
        /// </summary>
        public virtual ICollection<ChangeLogColumnReference> ChangeLogColumnRefs { get; set; }
    }
}
