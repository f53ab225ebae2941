/*
 * Base for managers that turn SharePoint list changes into a CAML configuration and keep the
 * change log's position. GetCurrentConfiguration asks the subclass for an empty-CAML
 * configuration, opens a client context from the action's configuration, and lets the subclass
 * fill that configuration from the change items while the context is open. GetChangeQuery builds
 * the item-level query that starts from a stored token. UpdateChangeLog saves the new token back
 * to the change log.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.CamlQuery.Configurations;
using zenririx.SPApps.Common.CamlQuery.Models;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Actions.Listener;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.CAML;
using zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.Configuration;
using zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.Factories;
using zenririx.SPNotifications.Common.Extensions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    /// <summary>
    /// Base for classes that read SharePoint change data into a CAML configuration of type T and
    /// keep the change log's last change token.
    /// </summary>
    public abstract class GenericChangeLogManager<T> where T : BaseActionCamlConfiguration
    {
        protected UnitOfWork unitOfWork;
        protected ChangeLog changeLog;
        protected string webUrl;
        protected ILogger Logger;

        protected abstract T GetChangeLogConfiguration(CamlConfigurationModel camlConfigurationModel);
        protected abstract void ProcessChangeItems(ClientContext context, T configuration);

        public GenericChangeLogManager(ChangeLog changeLog, string webUrl, UnitOfWork unitOfWork, ILogger logger)
        {
            this.changeLog = changeLog;
            this.unitOfWork = unitOfWork;
            this.webUrl = webUrl;
            this.Logger = logger;
        }

        public virtual T GetCurrentConfiguration(BaseActionConfiguration actionConfiguration)
        {
            // The provider is built with true as its second argument, while the expression actions
            // in this namespace pass false.
            ClientContextProvider clientContextProvider = new ClientContextProvider(actionConfiguration.GetConfiguration(), true);
            CamlConfigurationModel camlConfiguration = new CamlConfigurationModel()
            {
                Caml = string.Empty
            };
            T changeLogConfiguration = GetChangeLogConfiguration(camlConfiguration);

            using (ClientContext appOnlyContext = clientContextProvider.GetContext())
            {
                // The context is disposed as soon as ProcessChangeItems returns, so the subclass
                // must finish all its queries inside this call.
                ProcessChangeItems(appOnlyContext, changeLogConfiguration);
            }
            return changeLogConfiguration;
        }

        protected virtual ChangeQuery GetChangeQuery(string changeTokenStartValue)
        {
            ChangeTokenTrimmer changeTokenTrimmer = new ChangeTokenTrimmer(Logger);
            // Both constructor flags are false, so no change type or object type is included at
            // first. Only item changes of add, update, delete, move and rename are then turned on.
            ChangeQuery query = new ChangeQuery(false, false)
            {
                Item = true,
                Add = true,
                Update = true,
                DeleteObject = true,
                Move = true,
                Rename = true,
                ChangeTokenStart = changeTokenTrimmer.CreateChangeToken(changeTokenStartValue)
            };
            return query;
        }

        public virtual void UpdateChangeLog(ChangeLogConfiguration configuration)
        {
            // A null or empty token leaves the stored LastChangeToken as it is and saves nothing,
            // so the next read starts again from the old token.
            if (!string.IsNullOrEmpty(configuration.ChangeToken))
            {
                changeLog.LastChangeToken = configuration.ChangeToken;
                unitOfWork.ChangeLogRepository.Update(changeLog);
                unitOfWork.Save();
            }
        }
    }
}
