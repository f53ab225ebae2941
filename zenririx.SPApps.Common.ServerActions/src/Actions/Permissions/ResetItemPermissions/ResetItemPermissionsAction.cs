using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.Actions.MultiItemCommon;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.ResetItemPermissions
{
    /// <summary>
    /// A concrete ListItemAction class for resetting a list item's permissions
    /// </summary>
    public class ResetItemPermissionsAction : ListItemAction
    {
        /// <summary>
        /// An instance constructor for ResetItemPermissionsAction
        /// </summary>
        public ResetItemPermissionsAction(
            ResetItemPermissionsActionData actionData,
            ActionsRunner.ExecuteActionsRunnerData runnerData
        ) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        /// <summary>
        /// The typed action data
        /// </summary>
        protected ResetItemPermissionsActionData ActionData { get; set; }

        /// <summary>
        /// A method for executing logic until the action needs to be paused because of async processing,
        /// or the action completes.
        /// </summary>
        protected async override Task ExecuteSpecificListActionAsync(
            List list,
            ListItem item,
            List<ExpressionEvaluationResult> evaluationResults
        )
        {
            // only continue if there are evaluation results
            if (evaluationResults.AnyAndNotNull())
            {
                // get the evaluation result dictionary
                var evaluationResultsModel = GetEvaluationResultModel(evaluationResults);

                // reset the item's permissions
                await ResetItemPermissions(list, evaluationResultsModel);
            }
        }

        /// <summary>
        /// A method for resetting an item's permissions
        /// </summary>
        private async Task ResetItemPermissions(
            List list,
            Dictionary<string, ExpressionEvaluationResult> evaluationResults
        )
        {
            // get the item's ID
            object targetItemId = evaluationResults[ResetItemPermissionsActionData.LIST_ITEM_ID_KEY].EvaluationResult;

            IEnumerable itemIdsEnumerable = null;

            // A string is checked first because a string is also IEnumerable and would otherwise
            // be walked character by character.
            if (targetItemId is string)
            {
                // if is string, must be delimited
                itemIdsEnumerable = ListActionDataManager.splitListItemIdsRegex.Split(targetItemId as string);
            }
            else if (targetItemId is IEnumerable)
            {
                // if not string, may already take form of a collection with multiple values
                itemIdsEnumerable = targetItemId as IEnumerable;
            }
            else
            {
                // check others to see type is convertible into expected type (int list)
                if (int.TryParse(targetItemId == null ? null : targetItemId.ToString(), out int itemId))
                {
                    // A lone value that parses as an integer becomes a one-element list, for
                    // example 42 or "42" from a non-string type yields [42].
                    itemIdsEnumerable = new List<int> { itemId };
                }
            }

            // run through items
            int totalItemCount = 0;
            int currentItemCount = 0;

            // Reached when the value was null or a single value that does not parse as an integer.
            if (itemIdsEnumerable == null)
            {
                throw new Exception("API: no Items given");
            }

            // Items run one at a time, each reset committed by its own query, so an exception
            // leaves earlier items already reset.
            foreach (var rawItemId in itemIdsEnumerable)
            {
                // Empty pieces left by a trailing or doubled delimiter are not items.
                if (rawItemId is string && string.IsNullOrWhiteSpace((string)rawItemId))
                {
                    continue;
                }

                // Counted before parsing, so a skipped entry leaves this ahead of totalItemCount.
                currentItemCount++;
                int itemId;
                if (!int.TryParse(rawItemId == null ? null : rawItemId.ToString(), out itemId))
                {
                    // Entries that are null or not integers are skipped here, which makes the
                    // count check below throw after all valid items are already processed.
                    continue;
                }

                // process item 
                var item = list.GetItemById(itemId.ToString());
                totalItemCount++;

                // catch errors from processing individual items and put in better context
                try
                {
                    // reset item permissions
                    item.ResetRoleInheritance();
                    // The reset is sent to the server immediately so a failure is tied to this
                    // item ID in the catch below.
                    await item.Context.ExecuteQueryRetryAsync();

                    // report the item ID as an action output
                    var outputs = new ResetItemPermissionsActionOutputs()
                    {
                        ItemID = itemId
                    };
                    // One output is set per successfully reset item, before any later item can
                    // fail.
                    SetOutput(outputs);
                }
                catch (Exception e)
                {
                    var exceptionMessage = "An exception was encountered while processing Item with ID = " + itemId +
                        ":\r\n" + e.Message;

                    // The original exception is kept as the inner exception while the message
                    // names the failing item ID.
                    throw new Exception(exceptionMessage, e);
                }
            }

            // sanity check to ensure that all items were processed
            if (totalItemCount != currentItemCount)
            {
                // Fires whenever any entry was skipped; for example "3;x;5" gives 3 counted and 2
                // processed, after items 3 and 5 were already reset.
                throw new Exception("Processed item count was not equal to total expected item count");
            }
        }

        /// <summary>
        /// An override for converting the concrete ActionData into a BaseActionData
        /// </summary>
        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }
    }
}
