/*
 * Holds the JSON-bound settings of the delete-list-item action and creates the
 * DeleteListItemAction that runs them.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.DeleteListItem
{
    public class DeleteListItemActionData : ListActionData
    {
        [JsonProperty("ListItemId")]
        public string ListItemId { get; set; }
        [JsonProperty("MoveToRecycleBin")]
        public bool MoveToRecycleBin { get; set; }

        /// <summary>
        /// Each call returns a new executor that shares this data instance.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new DeleteListItemAction(this, runnerData);
        }

        /// <summary>
        /// Appends the ListItemId text as an expression to the base models, so its result can be
        /// looked up by property name in DeleteListItemAction.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> models = base.GetExpressionModels();
            models.Add(new ExpressionModel(ListItemId));
            return models;
        }
    }
}
