namespace zenririx.SPApps.Common.ServerActions.Actions.ListCommon
{
    using Client = Microsoft.SharePoint.Client;
    using Common;
    using ListActionDataManager = zenririx.SPApps.Common.ServerActions.Common.ListActionDataManager;
    using System.Threading.Tasks;
    using zenririx.SPApps.Common.ServerExpressions;
    using CSOM.DataProviders;
    using System.Collections.Generic;
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// base class for list item actions class
    /// </summary>
    public abstract class ListAction : BaseAction
    {
        #region constructors

        /// <summary>
        /// These back the protected properties below. The data manager and the data provider are
        /// created once and never replaced.
        /// </summary>
        private ListActionData actionData;
        private readonly ListActionDataManager listActionDataManager;
        private readonly ListDataProvider listDataProvider;
        private Expression<Func<Client.List, object>>[] loadListProps;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ListAction(ListActionData actionData,
                ActionsRunner.ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            // The settings are stored before the helpers are built, so subclasses can read
            // ActionData from their own constructors.
            this.ActionData = actionData;
            // The manager and the provider both use the app principal context, not a user context.
            this.listActionDataManager = new ListActionDataManager(this.ExecutionContext.AppPrincialContext);

            //setup data provider
            this.listDataProvider = new ListDataProvider(this.ExecutionContext.AppPrincialContext);

            //setup props for loading
            this.LoadListProps = new Expression<Func<Client.List, object>>[]
            {
                i => i.Id,
                i => i.RootFolder,
                i => i.BaseType
            };
        }
        #endregion

        /// <summary>
        /// action setting object
        /// </summary>
        protected ListActionData ActionData
        {
            get { return this.actionData; }
            set { this.actionData = value; }
        }

        /// <summary>
        /// action setting object manager
        /// </summary>
        protected ListActionDataManager ListActionDataManager
        {
            get { return this.listActionDataManager; }
        }
        /// <summary>
        /// Provider used to read SharePoint list data through the app principal context.
        /// </summary>
        protected ListDataProvider ListDataProvider
        {
            get { return this.listDataProvider; }
        }

        /// <summary>
        /// Expressions that select which list properties to load together with the list.
        /// </summary>
        protected Expression<Func<Client.List, object>>[] LoadListProps
        {
            get { return this.loadListProps; }
            set { this.loadListProps = value; }
        }

        /// <summary>
        /// main action execution routine
        /// </summary>
        protected override async Task ExecuteActionAsync(
            Client.ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            //execute action from based (list) action model
            await ExecuteListActionAsync(item, evaluationResults);
        }

        /// <summary>
        /// specific action execution routine
        /// </summary>
        /// <param name="item">source list item</param>
        /// <param name="evaluationResults">item expression evaluation results list</param>
        protected abstract Task ExecuteListActionAsync(Client.ListItem item, List<ExpressionEvaluationResult> evaluationResults);
    }
}
