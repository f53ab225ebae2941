/*
 * Fetches one user's SharePoint user profile properties and publishes them as the action output.
 * The base class calls ExecuteUserProfileActionAsync, which goes through the public
 * GetUserProfileAsync to the private overload with the app-principal context. That overload asks
 * PeopleManager for the properties of the login from User.GetLoginEmail, runs the query with retry
 * and outputs the property dictionary.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using zenririx.SPApps.Common.ServerActions.Actions.Permissions.Common;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetUserProfile
{
    internal partial class GetUserProfileAction : BaseUserProfileAction
    {
        #region Private Fields

        /// <summary>
        /// Set by the constructor and returned by the ActionData property.
        /// </summary>
        private GetUserProfileActionData _ActionData;

        /// <summary>
        /// GetUserProfileAsync reads the login from this field; if it is null, reading the login
        /// throws a NullReferenceException before any query runs.
        /// </summary>
        private ProfileUser User;

        #endregion Private Fields

        #region Public Constructors

        public GetUserProfileAction(GetUserProfileActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }



        #endregion Public Constructors

        #region Protected Properties

        protected GetUserProfileActionData ActionData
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

        #endregion Protected Properties

        #region Protected Methods

        protected override async Task ExecuteUserProfileActionAsync(Dictionary<string, ExpressionEvaluationResult> evaluationResultModel)
        {
            // The lookup reads only the User field, not the evaluation results passed in.
            await this.GetUserProfileAsync();
        }

        #endregion Protected Methods

        #region Public Methods

        public async Task GetUserProfileAsync()
        {
            await GetUserProfileAsync(this.ExecutionContext.AppPrincialContext);
        }

        #endregion Public Methods

        #region Private Methods

        private async Task GetUserProfileAsync(ClientContext context)
        {
            var manager = new PeopleManager(context);
            string login = User.GetLoginEmail();

            var userProperties = manager.GetPropertiesFor(login);
            // Both Load and ExecuteQueryRetryAsync must run before UserProfileProperties is read,
            // since the client object is only filled once the query executes.
            context.Load(userProperties);
            await context.ExecuteQueryRetryAsync();

            this.SetOutput(new GetUserProfileActionOutputs
            {
                UserProfile = userProperties.UserProfileProperties
            });
        }
        #endregion Private Methods

        #region Private Classes

        private sealed partial class ProfileUser
        {
            private string _LoginEmail;
        }

        private sealed class GetUserProfileActionOutputs
        {
            /// <summary>
            /// Maps each profile property name to the value returned for this user.
            /// </summary>
            public IDictionary<string, string> UserProfile { get; set; }
        }

        #endregion Private Classes
    }
}
