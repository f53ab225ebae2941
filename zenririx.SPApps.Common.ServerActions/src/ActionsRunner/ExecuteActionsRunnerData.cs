/*
 * Holds the state shared by every run item in one action-flow run: the execution context, history
 * logger, list item version handler, expression helpers, connector data provider, cancellation
 * token and a flow-termination marker. The run items shown pass this same instance into each
 * nested ExecuteActionsRunner they create. Because of that, a FlowTermination stored here is seen
 * at every nesting level. The three permission providers are built on first read from
 * ExecutionContext.AppPrincialContext and cached on this object, so ExecutionContext must be
 * assigned before any of them is read.
 */
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerActions.Models;
using System.Threading;
using zenririx.SPApps.Common.ServerActions.Actions.TerminateFlow;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteActionsRunnerData
    {
        public ExecutionContext ExecutionContext { get; set; }

        public IActionHistoryLogger HistoryLogger { get; set; }

        public IActionListItemsVersionHandler ListItemVersionHandler { get; set; }

        public EvaluatePlaceholderModel EvaluatePlaceholderModel { get; set; }

        public ActionsDataExpressionValuesManager ExpressionsValuesManager { get; set; }

        public ActionsExecutionContextData ContextData { get; set; }

        private RoleDefinitionProvider roleDefinitionProvider;
        public RoleDefinitionProvider RoleDefinitionProvider
        {
            get
            {
                // Built once on first read and reused after that; if ExecutionContext is still
                // null at that point, the property read throws NullReferenceException.
                if (roleDefinitionProvider == null)
                {
                    roleDefinitionProvider = new RoleDefinitionProvider(this.ExecutionContext.AppPrincialContext);
                }
                return roleDefinitionProvider;
            }
        }
        private SiteGroupsProvider siteGroupsProvider;
        public SiteGroupsProvider SiteGroupsProvider
        {
            get
            {
                // Same lazy pattern as the role definition provider: one instance per run-data
                // object, created from the app principal context.
                if (siteGroupsProvider == null)
                {
                    siteGroupsProvider = new SiteGroupsProvider(this.ExecutionContext.AppPrincialContext);
                }
                return siteGroupsProvider;
            }
        }
        private SiteUsersProvider siteUsersProvider;
        public SiteUsersProvider SiteUsersProvider
        {
            get
            {
                // Same lazy pattern; the provider lives as long as this run-data object.
                if (siteUsersProvider == null)
                {
                    siteUsersProvider = new SiteUsersProvider(this.ExecutionContext.AppPrincialContext);
                }
                return siteUsersProvider;
            }
        }

        public IConnectorDataProvider ConnectorDataProvider { get; set; }

        public CancellationToken CancellationToken { get; set; }

        public bool ActionExecutionStarted { get; set; }

        public FlowTermination FlowTermination { get; set; }
        /// <summary>
        /// A run counts as terminated only because a FlowTermination object is present, whatever
        /// its status. Loops stop iterating and scopes skip their end branches once this is true.
        /// </summary>
        public bool IsFlowTerminated { get { return FlowTermination != null; } }
    }
}
