/*
 * Resolves a target site URL from the action's evaluated expressions, validates that site
 * collection, and parses a list of user logins from another expression. It then ensures each login
 * as a user of the target site, retrying each one, and publishes the resolved users and the failed
 * logins as the action's output. ExecuteActionAsync must fill the parameters field before
 * AddUsersToSiteAsync reads it.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Exceptions;
using zenririx.Graph;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.PartnerPortal.Shared.ServerUtilities;
using zenririx.Shared.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerUtilities.Device;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientContextExtensions = Microsoft.SharePoint.Client.ClientContextExtensions;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddUsersToSite
{
    public class AddUsersToSiteAction : BaseAction
    {
        private AddUsersToSiteActionData actionData;
        private AddUsersToSiteAction.Parameters parameters;

        public AddUsersToSiteAction(AddUsersToSiteActionData actionData, zenririx.SPApps.Common.ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData)
            :base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected AddUsersToSiteActionData ActionData
        {
            get
            {
                return this.actionData;
            }
            set
            {
                this.actionData = value;
            }
        }

        protected override async System.Threading.Tasks.Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            Dictionary<string, ExpressionEvaluationResult> evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            parameters = new Parameters {
                addUserSite = evaluationResultModel["AddUsersToSite"].EvaluationResult?.ToString().Trim('/')
            };
            if (string.IsNullOrEmpty(parameters.addUserSite))
                throw new Exception("\"Add Users to Site\" parameter is not specified");
            //lets check if we got a relative url, specifically for "Add Users To Site" is must be an absolute url
            if (!parameters.addUserSite.StartsWith("http"))
            {
                // A value not starting with "http" is joined onto the value GetHostUrl derives
                // from the executing web's URL, so the validation and client context below receive
                // an absolute URL.
                string tenatUrl = zenririx.SPApps.Common.ServerAPI.Utilities.UrlUtility.GetHostUrl(ExecutionContext.WebUrl);
                parameters.addUserSite = zenririx.SPApps.Common.ServerAPI.Utilities.UrlUtility.CombineUrl(tenatUrl, parameters.addUserSite);
            }

            this.ValidateSiteCollection(parameters.addUserSite);

            // Each parsed entry yields its Upn, falling back to LoginName when Upn is null.
            ParseResult parsedResults = ParseValues(evaluationResultModel["UserLoginNames"].EvaluationResult, rawData => rawData.Upn ?? rawData.LoginName);
            if (!parsedResults.IsValid)
            {
                throw new Exception("Failed to parse User Logins" + parsedResults.ErrorMessage);
            }
            parameters.userLoginNames = parsedResults.Values.ToArray();

            // Add users to site first
            try
            {
                await AddUsersToSiteAsync();
            }
            catch (Exception ex)
            {
                // Per-login failures are caught inside AddUsersToSiteAsync, so only errors outside
                // that loop, such as cloning the context or setting output, arrive here. The
                // original exception is kept as the inner exception.
                throw new Exception("Failed to Add user to site. " + ex.Message, ex);
            }
        }

        private async Task AddUsersToSiteAsync()
        {
            // The app-principal context is cloned onto the target site so that EnsureUser acts on
            // that site's web rather than the executing web.
            ClientContext ctx = ClientContextExtensions.Clone(ExecutionContext.AppPrincialContext, parameters.addUserSite, null);
            List<SPUserData> validUsers = new List<SPUserData>(parameters.userLoginNames.Length);
            List<string> invalidLogins = new List<string>();
            foreach (string userLoginName in parameters.userLoginNames)
            {
                try
                { 
                    // The whole ensure, load and execute sequence is retried as one unit. A user
                    // is added to validUsers only after the query succeeds.
                    await RetryUtility.ExecuteWithRetryOrThrowErrorAsync(async () =>
                    { 
                        var user = ctx.Web.EnsureUser(userLoginName);
                        ctx.Load(user);
                        await ctx.ExecuteQueryRetryAsync();
                        SPUserData data = new SPUserData(user);
                        validUsers.Add(data);
                    }, 10, 500);
                }
                catch (Exception ex)
                {
                    // A login that still fails after retrying is recorded and logged as a warning,
                    // and the loop moves on, so one bad login does not stop the rest.
                    invalidLogins.Add(userLoginName);
                    this.WriteWarningToLogHistory("Failed to Add user to site. Invalid userlogin name :" + userLoginName, ex.Message);
                }
            }
            // Set output after all the users have been processed
            var result = new Output
            {
                UsersToSharewith = validUsers.ToArray(),
                InvalidUserLoginNames = invalidLogins.ToArray()
            };
            // Output is set even when every login fails; in that case UsersToSharewith is an empty
            // array.
            this.SetOutput(result);
        }

        /// <summary>
        /// Output shape: the resolved users and the logins that could not be ensured.
        /// </summary>
        private class Output
        {
            public SPUserData[] UsersToSharewith { get; set; }
            public string[] InvalidUserLoginNames { get; set; }
        }

        private class Parameters
        {
            public string addUserSite;
            public string[] userLoginNames { get; set; }
        }
    }
}
