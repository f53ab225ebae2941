/*
 * Carries the services and state shared by every step of a run: the runner and each run item read
 * the execution context, history logger, expression manager, placeholder model and context data
 * from one instance. Most members are plain get/set wrappers. The three site providers are created
 * on first read from the execution context's app principal context and reused afterwards, so
 * ExecutionContext must be set before any of them is read.
 */
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.PartnerPortal.Connectors.ConnectorData;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteActionsRunnerData
    {
        ExecutionContext executionContext;
        IActionHistoryLogger historyLogger;
        IActionListItemsVersionHandler listItemVersionHandler;
        EvaluatePlaceholderModel evaluatePlaceholderModel;
        ActionsDataExpressionValuesManager expressionsValuesManager;
        ActionsExecutionContextData contextData;
        RoleDefinitionProvider roleDefinitionProvider;
        SiteGroupsProvider siteGroupsProvider;
        SiteUsersProvider siteUsersProvider;        
        IConnectorDataProvider connectorDataProvider;

        public ExecutionContext ExecutionContext
        {
            set
            {
                this.executionContext = value;
            }
            get
            {
                return this.executionContext;
            }
        }

        public IActionHistoryLogger HistoryLogger
        {
            set
            {
                this.historyLogger = value;
            }

            get
            {
                return this.historyLogger;
            }
        }

        public IActionListItemsVersionHandler ListItemVersionHandler
        {
            set
            {
                this.listItemVersionHandler = value;
            }
            get
            {
                return this.listItemVersionHandler;
            }
        }

        /// <summary>
        /// Its Item is the list item that every run item built from this data executes against.
        /// </summary>
        public EvaluatePlaceholderModel EvaluatePlaceholderModel
        {
            set
            {
                this.evaluatePlaceholderModel = value;
            }

            get
            {
                return this.evaluatePlaceholderModel;
            }
        }

        public ActionsDataExpressionValuesManager ExpressionsValuesManager
        {
            get
            {
                return this.expressionsValuesManager;
            }
            set
            {
                this.expressionsValuesManager = value;
            }
        }

        /// <summary>
        /// Holds ActionsOutput, through which run items store their outputs and read those of other
        /// steps.
        /// </summary>
        public ActionsExecutionContextData ContextData
        {
            set
            {
                this.contextData = value;
            }

            get
            {
                return this.contextData;
            }
        }

        /// <summary>
        /// Built once, from the ExecutionContext in effect at the first read; assigning a new
        /// ExecutionContext later does not rebuild it.
        /// </summary>
        public RoleDefinitionProvider RoleDefinitionProvider
        {
            get
            {
                if(this.roleDefinitionProvider == null)
                {
                    this.roleDefinitionProvider = new RoleDefinitionProvider(this.ExecutionContext.AppPrincialContext);
                }
                return this.roleDefinitionProvider;
            }
        }

        /// <summary>
        /// Cached like RoleDefinitionProvider, so later reads return the same instance.
        /// </summary>
        public SiteGroupsProvider SiteGroupsProvider
        {
            get
            {
                if (this.siteGroupsProvider == null)
                {
                    this.siteGroupsProvider = new SiteGroupsProvider(this.ExecutionContext.AppPrincialContext);
                }
                return this.siteGroupsProvider;
            }
        }

        /// <summary>
        /// Cached like the other providers; it fails on first read if ExecutionContext is still
        /// null.
        /// </summary>
        public SiteUsersProvider SiteUsersProvider
        {
            get
            {
                if (this.siteUsersProvider == null)
                {
                    this.siteUsersProvider = new SiteUsersProvider(this.ExecutionContext.AppPrincialContext);
                }
                return this.siteUsersProvider;
            }
        }

        /// <summary>
        /// Unlike the site providers it has no lazy default and stays null until assigned.
        /// </summary>
        public IConnectorDataProvider ConnectorDataProvider
        {
            get
            {
                return this.connectorDataProvider; 
            }
            set
            {
                this.connectorDataProvider = value;
            }
        }
    }
 }
