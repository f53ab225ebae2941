/*
 * Finds the calculated expression linked to an action id through the CalculatedExpressionAction
 * link rows.
 */
using System.Data.Entity;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

namespace zenririx.SPNotifications.DataAccess.Repositories.CalculatedExpressions
{
    public class CalculatedExpressionActionRepository : GenericRepository<CalculatedExpressionAction>
    {
        public CalculatedExpressionActionRepository(NotificationsContext context) : base(context)
        {
        }

        public CalculatedExpression GetExpressionByActionId(int actionId)
        {
            // The includes load each column reference's change-log column and that column's change
            // log together with the expression; the result is null when no link row has this
            // action id.
            return dbSet.Where(x => x.ActionId == actionId)
                        .Include(x => x.Expression)
                        .Include(x => x.Expression.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn))
                        .Include(x => x.Expression.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn.ChangeLog))
                        .FirstOrDefault()?.Expression;
        }
    }
}
