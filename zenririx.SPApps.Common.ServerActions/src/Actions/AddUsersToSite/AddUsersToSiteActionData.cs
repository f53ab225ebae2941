using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddUsersToSite
{
    /// <summary>
    /// Action data for registering users on a site collection: the site (absolute or relative to
    /// the tenant host) and the users' logins, both expressions. The action reads their results
    /// under these JSON names.
    /// </summary>
    public class AddUsersToSiteActionData : BaseActionData
    {
        [JsonProperty("AddUsersToSite")]
        public string AddUsersToSite { get; set; }

        [JsonProperty("UserLoginNames")]
        public string UserLoginNames { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AddUsersToSiteAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressions = base.GetExpressionModels();

            expressions.Add(new ExpressionModel(AddUsersToSite));
            expressions.Add(new ExpressionModel(UserLoginNames));
            return expressions;
        }
    }
}
