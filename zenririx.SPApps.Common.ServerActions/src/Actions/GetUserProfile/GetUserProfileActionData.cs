/*
 * Holds the User setting of a get-user-profile action, read from JSON under "User", and creates
 * the GetUserProfileAction that runs it. GetExpressionModels appends User after the base models,
 * so the user is evaluated as an expression along with the base action's expressions.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GetUserProfile
{
    public class GetUserProfileActionData : BaseActionData
    {
        #region Public Constructors

        public GetUserProfileActionData()
        {
        }

        #endregion Public Constructors

        #region Public Properties

        [JsonProperty("User")]
        public string User { get; set; }

        #endregion Public Properties


        #region Public Methods

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GetUserProfileAction(this, runnerData);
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
