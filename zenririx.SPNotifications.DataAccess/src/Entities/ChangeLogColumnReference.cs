/*
 * Links a change log column to the calculated expressions that use it. It also keeps the time they
 * last ran, in change log token ticks.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using System.Collections.Generic;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class ChangeLogColumnReference
    {
        [Key] 
        public int Id { get; set; }

        [Required]
        public int ChangeLogColumnId { get; set; }
        [ForeignKey(nameof(ChangeLogColumnId))] 
        public ChangeLogColumn ChangeLogColumn { get; set; }

        [Index]
        public long LastExecutedTime { get; set; }

        /// <summary>
        /// Copies ticks from the change log's current token, so it throws on the same malformed
        /// tokens as ChangeLog.GetTokenTicks.
        /// </summary>
        public void SetLastExecutedTimeFromChangeLog(ChangeLog changeLog) 
        {
            this.LastExecutedTime = changeLog.GetTokenTicks();
        }

        /// <summary>
        /// Reads through the ChangeLogColumn navigation, which is not virtual, so it must already
        /// be loaded or this and GetColumnData throw.
        /// </summary>
        public int GetChangeLogId()
        {
            return this.ChangeLogColumn.ChangeLogId;
        }

        public string GetColumnData() 
        {
            return this.ChangeLogColumn.ColumnData;
        }

        public virtual ICollection<CalculatedExpression.CalculatedExpression> CalculatedExpressions { get; set; }
    }
}
