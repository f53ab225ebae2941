using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerExpressions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.ResetItemPermissions
{
    /// <summary>
    /// Defines the data for a ResetItemPermissionsAction
    /// </summary>
    public class ResetItemPermissionsActionData : ListActionData
    {

        /// <summary>
        /// An instance constructor for a ResetItemPermissionsActionData
        /// </summary>
        public ResetItemPermissionsActionData() : base()
        {

        }

        /// <summary>
        /// The ID(s) of the list item(s) whose permissions are reset
        /// </summary>
        public const string LIST_ITEM_ID_KEY = "ListItemId";

        [JsonProperty("ListItemId")]
        public string ListItemId { get; set; }

        /// <summary>
        /// A method for getting the associated ResetItemPermissionsAction object
        /// </summary>
        /// <param name="runnerData"></param>
        public override BaseAction GetExecutor
                 (ActionsRunner.ExecuteActionsRunnerData runnerData)
        {
            // return executor
            return new ResetItemPermissionsAction(this, runnerData);
        }

        /// <summary>
        /// Override to provide the list item ID expression to the evaluator
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            // The base expressions come first and the item ID expression is appended last, so the
            // evaluator receives the list expressions before this one.
            var expressions = base.GetExpressionModels();

            // add the item ID expression
            expressions.Add(new ExpressionModel(ListItemId));

            // return expressions
            return expressions;
        }
    }
}
