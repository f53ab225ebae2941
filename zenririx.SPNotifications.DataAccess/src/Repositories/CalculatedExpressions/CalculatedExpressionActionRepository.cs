/*
 * Reads calculated expressions and their run-state flags through the link rows that tie an action
 * id to an expression. One query fetches a single expression with its change-log column graph
 * eager-loaded. Another joins the links to expressions for a batch of action ids and folds the
 * flags into a dictionary keyed by action id.
 */
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.DataAccess.Repositories.CalculatedExpressions
{
    public class CalculatedExpressionActionRepository : GenericRepository<Entities.CalculatedExpression.CalculatedExpressionAction>
    {
        public CalculatedExpressionActionRepository(NotificationsContext context) : base(context)
        { }

        /// <summary>
        /// Method retuns calculation expression for the ActionId
        /// </summary>
        public CalculatedExpression GetExpressionByActionId(int actionId)
        {
            // Loads the expression, each column reference's column and that column's change log in
            // the same query, so callers can walk the graph without further lookups.
            var action = dbSet.Where(x => x.ActionId == actionId)
                .Include(x => x.Expression)
                .Include(x => x.Expression.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn))
                .Include(x => x.Expression.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn.ChangeLog))
                .FirstOrDefault();
            // Null when no link row exists for the action id.
            return action?.Expression;
        }

        /// <summary>
        /// Method returns a Run State for the calculation actions
        /// </summary>
        public Dictionary<int, ConfigurationRunState> GetConfigurationRunStates(IEnumerable<int> actionIds)
        {
            // Materialising the ids lets Contains become an IN filter in SQL; an empty input
            // yields an empty dictionary.
            List<int> ids = actionIds.ToList();

            var actions = from expressionAction in this.dbSet
                          join expression in this.context.CalculatedExpressions
                              on expressionAction.CalculatedExpressionId equals expression.Id
                          where ids.Contains(expressionAction.ActionId)
                          select new { expressionAction, expression };
            
            var list = actions.Select(x => new { ActionId = x.expressionAction.ActionId, Info = x.expression.Info, Disabled = x.expression.Disabled, NeedToDelete = x.expression.NeedToDelete, IsDeleted = x.expression.IsDeleted }).ToList();

            var results = new Dictionary<int, ConfigurationRunState>();

            foreach (var action in list)
            {
                // Assigning through the indexer rather than Add keeps the last row for a repeated
                // action id instead of throwing; action ids with no matching expression get no
                // entry.
                results[action.ActionId] = new ConfigurationRunState
                {
                    Info = action.Info,
                    Disabled = action.Disabled,
                    NeedToDelete = action.NeedToDelete,
                    IsDeleted = action.IsDeleted
                };
            }

            return results;
        }
    }
}
