using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetUserSPGroups
{
    internal class GetUserSPGroupsAction : BaseAction
    {
        #region Private Fields

        private GetUserSPGroupsActionData _ActionData;

        #endregion Private Fields

        #region Private Fields

        /// <summary>
        /// Groups with these exact titles are left out of the output even when they are visible;
        /// the match is case-sensitive.
        /// </summary>
        private string[] DefaultGroupsToIgnore = new string[] { "Limited Access", "Reviewers" };

        #endregion Private Fields

        #region Public Constructors

        public GetUserSPGroupsAction(GetUserSPGroupsActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData; 
        }

        #endregion Public Constructors

        #region Public Properties

        protected GetUserSPGroupsActionData ActionData
        {
            get
            {
                return _ActionData;
            }

            set
            {
                _ActionData = value;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Takes the first user the evaluated User expression names (an e-mail, login, lookup id or
        /// person value, resolved as the user profile action does); with no user, userId stays 0.
        /// </summary>
        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            int userId = 0;

            UsersAndGroups usersAndGroups = await ParseUsersOrGroupsAsync(evaluationResultModel[ExpressionModel.APP_UserExpression].EvaluationResult, false);

            if (usersAndGroups != null)
            {
                // Convert.ToInt32 turns a null Id into 0, so a missing user or Id also gives 0.
                userId = System.Convert.ToInt32(usersAndGroups?.Users?.FirstOrDefault()?.Id);
            }


            await GetUserSPGroupsAsync(userId);


            await Task.CompletedTask;
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Lists the titles of the site groups the user with this id belongs to, leaving out those
        /// hidden in the UI and those in DefaultGroupsToIgnore; the output may be an empty array.
        /// An id the site does not know fails the query.
        /// </summary>
        public async Task GetUserSPGroupsAsync(int userId)
        {
            GroupCollection userSPGroups = ExecutionContext.AppPrincialContext.Web.SiteUsers.GetById(userId).Groups;
            ExecutionContext.AppPrincialContext.Load(userSPGroups);
            // The groups must be loaded and executed before the properties are read, or reading
            // Title and IsHiddenInUI throws.
            await ExecutionContext.AppPrincialContext.ExecuteQueryAsync();

            System.Collections.Generic.IEnumerable<Group> spGroups = userSPGroups.AsEnumerable().Where(d => !d.IsHiddenInUI && !DefaultGroupsToIgnore.Any(d1 => d1 == d.Title));

            var Users = spGroups.Select(x => x.Title).ToArray();

            SetOutput(new GetUserSPGroupsActionOutputs
            {
                UserGroups = Users,
            });
        }

        #endregion Public Methods

        #region Private Classes

        private sealed class GetUserSPGroupsActionOutputs
        {
            public string[] UserGroups { get; set; }
        }

        #endregion Private Classes
    }
}
