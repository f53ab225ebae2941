/*
 * Gives TriggeredActionExecutingConfigurations the shared data-access behaviour of the generic
 * base over the notifications context, adding no queries of its own.
 */
using Newtonsoft.Json;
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
