/*
 * Generic repository for scheduled action executing configurations; it adds no members, so all its
 * data access comes from GenericRepository over the given context.
 */
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess.Repositories;


namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.ScheduledActions
{
    public class ScheduledActionExecutingConfigurationsRepository : GenericRepository<ScheduledActionExecutingConfigurations>
    {
        public ScheduledActionExecutingConfigurationsRepository(NotificationsContext context) : base(context)
        {

        }
    }
}
