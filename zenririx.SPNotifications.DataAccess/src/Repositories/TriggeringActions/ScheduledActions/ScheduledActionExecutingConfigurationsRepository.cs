/*
 * Repository for scheduled-action executing configuration entities that only passes the
 * notifications context to the generic repository base and adds no queries.
 */
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.ScheduledActions
{
    public class ScheduledActionExecutingConfigurationsRepository : GenericRepository<ScheduledActionExecutingConfigurations>
    {
        public ScheduledActionExecutingConfigurationsRepository(NotificationsContext context) : base(context) { }
    }
}
