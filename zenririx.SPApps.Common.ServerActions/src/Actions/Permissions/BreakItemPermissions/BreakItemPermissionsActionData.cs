/*
 * Holds the action's three settings as JSON-bound expression strings. It creates the matching
 * executor and adds those expressions to the ones the base list data already declares.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.BreakItemPermissions
{
    public class BreakItemPermissionsActionData : ListActionData
    {
        [JsonProperty("ListItemId")]
        public string ListItemId { get; set; }

        [JsonProperty("ClearSubscopes")]
        public string ClearSubscopes { get; set; }

        [JsonProperty("CopyRoleAssignments")]
        public string CopyRoleAssignments { get; set; }

        /// <summary>
        /// Passes itself in, so the executor reads these exact settings.
        /// </summary>
        public override BaseAction GetExecutor(ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData)
        {
            return new BreakItemPermissionsAction(this, runnerData);
        }

        /// <summary>
        /// The three models are appended after the base models. The executor looks up their results
        /// under the same property names: ListItemId, ClearSubscopes and CopyRoleAssignments.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressionModels = base.GetExpressionModels();

            expressionModels.Add(
                new ExpressionModel(ListItemId)
            );
            expressionModels.Add(
                new ExpressionModel(ClearSubscopes)
            );
            expressionModels.Add(
                new ExpressionModel(CopyRoleAssignments)
            );

            return expressionModels;
        }
    }
}
