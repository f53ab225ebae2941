using System.Collections.Generic;
using Newtonsoft.Json;

using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.AddItemPermissions
{
    /// <summary>
    /// Serialized configuration for the step; each property holds an expression evaluated at run
    /// time rather than a literal value.
    /// </summary>
    public class AddItemPermissionsActionData : ListActionData
    {
        #region Properties

        /// <summary>
        /// ID of the modified item
        /// </summary>
        [JsonProperty("ListItemId")]
        public string ListItemId { get; set; }

        /// <summary>
        /// Name or ID of the role definition to be applied on the item
        /// </summary>
        [JsonProperty("PermissionLevel")]
        public string PermissionLevel { get; set; }

        /// <summary>
        /// Users or groups that are given the permissions defined
        /// </summary>
        [JsonProperty("UserOrGroup")]
        public string UserOrGroup { get; set; }

        #endregion

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AddItemPermissionsAction(this, runnerData);
        }

        /// <summary>
        /// Adds this step's three expressions after the base list's; their order is the order in
        /// which evaluation results come back to the executor.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> result = base.GetExpressionModels();

            result.Add(new ExpressionModel(ListItemId));
            result.Add(new ExpressionModel(PermissionLevel));
            result.Add(new ExpressionModel(UserOrGroup));

            return result;
        }
    }
}
