/*
 * Generic repository for triggered action executing configurations; with no members of its own, it
 * relies entirely on GenericRepository over the given context.
 */
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;


namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.TriggeredActions
{
    public class TriggeredActionExecutingConfigurationsRepository : GenericRepository<TriggeredActionExecutingConfigurations>
    {
        public TriggeredActionExecutingConfigurationsRepository(NotificationsContext context) : base(context)
        {

        }
    }
}
