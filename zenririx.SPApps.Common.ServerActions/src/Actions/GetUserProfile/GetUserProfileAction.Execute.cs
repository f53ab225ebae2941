using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetUserProfile
{
    // The lost half of GetUserProfileAction, written from its callers: before the profile is read, the
    // evaluated "User" setting (an e-mail, login, lookup id or person value) is resolved to a site user,
    // whose login (claims form, ending in the e-mail) names the profile PeopleManager reads.
    internal partial class GetUserProfileAction
    {
        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);
            var usersAndGroups = await ParseUsersOrGroupsAsync(evaluationResultModel["User"].EvaluationResult, false);
            var principal = usersAndGroups.Users.FirstOrDefault();
            if (principal == null)
            {
                throw new Exception("No user found for the user profile.");
            }
            User = new ProfileUser(principal.LoginName);
            await base.ExecuteActionAsync(item, evaluationResults);
        }

        private sealed partial class ProfileUser
        {
            public ProfileUser(string loginEmail)
            {
                _LoginEmail = loginEmail;
            }

            public string GetLoginEmail()
            {
                return _LoginEmail;
            }
        }
    }
}
