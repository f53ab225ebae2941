/*
 * Non-generic contract for triggering-action managers, which adds an existence check, and a
 * generic form that adds inserting an entry, reading its model and creating from a model.
 */
using zenririx.Common.ServiceData.TriggeringActions;

namespace zenririx.SPNotifications.API.Configuration.TriggeringConfigurations
{
    interface ITriggeringActionsConfigurationManager : IBaseConfigurationManager
    {
        bool HasConfiguration();
    }

    interface ITriggeringActionsConfigurationManager<TEntry, TModel> : ITriggeringActionsConfigurationManager
    {
        void AddEntity(TEntry entry);

        TModel GetModel();

        void Create(TModel configuration);
    }
}
