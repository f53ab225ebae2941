/*
 * Finds a triggered action through one of its action links and eager-loads that triggered action's
 * ChangeLog, so the ChangeLog needs no further query.
 */
using System.Data.Entity;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;


namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.TriggeredActions
{
    public class TriggeredActionActionsRepository : GenericRepository<TriggeredActionAction>
    {
        public TriggeredActionActionsRepository(NotificationsContext context) : base(context)
        {
        }

        public TriggeredAction GetTriggeredActionByActionId(int actionId)
        {
            var action = dbSet.Where(x => x.ActionId == actionId).Include(x => x.TriggeredAction.ChangeLog).FirstOrDefault();
            // Null when no link matches actionId; if several match, FirstOrDefault takes one, with
            // no ordering applied.
            return action?.TriggeredAction;
        }

    }
}
