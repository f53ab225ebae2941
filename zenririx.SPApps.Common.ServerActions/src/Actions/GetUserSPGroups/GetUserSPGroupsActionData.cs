/*
 * Holds the User setting of a get-user-groups action, read from JSON under "User", and creates the
 * GetUserSPGroupsAction that runs it. GetExpressionModels adds User after the base models, and
 * that action reads its evaluated value to find the user id.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetUserSPGroups
{
    internal class GetUserSPGroupsActionData : BaseActionData
    {
        #region Public Properties       

        [JsonProperty("User")]
        public string User { get; set; }

        #endregion Public Properties

        #region Public Methods

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GetUserSPGroupsAction(this, runnerData);
        }
        public override List<ExpressionModel> GetExpressionModels()
        {
            var result = base.GetExpressionModels();
            result.Add(new ExpressionModel(User));
            return result;
        }
        #endregion Public Methods
    }
}
