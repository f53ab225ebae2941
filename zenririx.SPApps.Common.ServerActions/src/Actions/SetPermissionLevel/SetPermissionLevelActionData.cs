/*
 * Holds the action's configured inputs as JSON-bound strings, each of which may be an expression,
 * and creates the SetPermissionLevelAction that runs them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.SetPermissionLevel
{
    public class SetPermissionLevelActionData : BaseActionData
    {
        [JsonProperty("UserOrGroup")]
        public string UserOrGroup { get; set; }

        [JsonProperty("PermissionLevel")]
        public string PermissionLevel { get; set; }

        [JsonProperty("SiteCollectionUrl")]
        public string SiteCollectionUrl { get; set; }

        /// <summary>
        /// Kept as a string so it can hold an expression; the action converts the evaluated value
        /// to a bool.
        /// </summary>
        [JsonProperty("RemoveExistingPermissions")]
        public string RemoveExistingPermissions { get; set; }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData) => new SetPermissionLevelAction(this, runnerData);

        /// <summary>
        /// Appends one expression model for each of the four inputs after those supplied by the
        /// base class.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressionModels = base.GetExpressionModels();
            expressionModels.Add(new ExpressionModel(UserOrGroup));
            expressionModels.Add(new ExpressionModel(PermissionLevel));
            expressionModels.Add(new ExpressionModel(SiteCollectionUrl));
            expressionModels.Add(new ExpressionModel(RemoveExistingPermissions));
            return expressionModels;
        }
    }
}
