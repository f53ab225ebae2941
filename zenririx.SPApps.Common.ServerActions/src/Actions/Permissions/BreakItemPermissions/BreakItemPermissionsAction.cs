/*
 * Breaks permission inheritance on one or more list items named by an evaluated id expression. The
 * override receives the evaluated expressions, turns them into a lookup keyed by setting name and
 * reads three values from it: the item ids and two booleans. Ids may arrive as a delimited string,
 * any enumerable or a single number. Each valid id costs two round trips: one reads
 * HasUniqueRoleAssignments and one commits BreakRoleInheritance. An output carrying the id is then
 * set. An invalid id stops nothing mid-loop, but an exception is raised after all other ids are
 * processed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.Permissions.BreakItemPermissions
{
    public class BreakItemPermissionsAction : ListItemAction
    {
        public BreakItemPermissionsAction(
            BreakItemPermissionsActionData actionData,
            ServerActions.ActionsRunner.ExecuteActionsRunnerData runnerData
        )
            : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected BreakItemPermissionsActionData ActionData { get; set; }

        protected override async Task ExecuteSpecificListActionAsync(
            List list,
            ListItem item,
            List<ExpressionEvaluationResult> evaluationResults
        )
        {
            // With no evaluation results the action returns quietly: no item is touched and no
            // output is set.
            if (evaluationResults.IsNotEmpty())
            {
                // The results are keyed by setting property name, which is why the lookups below
                // use nameof.
                var evaluations = GetEvaluationResultModel(evaluationResults);
                await ExecuteSpecificListActionAsync(list, evaluations);
            }
        }

        private async Task ExecuteSpecificListActionAsync(List list, Dictionary<string, ExpressionEvaluationResult> p)
        {
            var itemIdOption = p[nameof(ActionData.ListItemId)].EvaluationResult;
            IEnumerable itemIds = null;
            // A null evaluation reaches GetBooleanFromExpression as a null string.
            var clearsubscopes = GetBooleanFromExpression(p[nameof(ActionData.ClearSubscopes)].EvaluationResult?.ToString());
            var CopyRoleAssignments = GetBooleanFromExpression(p[nameof(ActionData.CopyRoleAssignments)].EvaluationResult?.ToString());

            // The string test must come before the IEnumerable test, because a string is itself
            // enumerable and would otherwise be walked character by character.
            if (itemIdOption is string)
            {
                itemIds = ListActionDataManager.splitListItemIdsRegex.Split(itemIdOption as string);
            }
            else if (itemIdOption is IEnumerable)
            {
                itemIds = itemIdOption as IEnumerable;
            }
            else
            {
                // This is the fallback for scalars. An int 7 becomes "7" and then the one-item
                // array [7]. A null or non-numeric value leaves itemIds null, which triggers the
                // throw below.
                if (int.TryParse(itemIdOption?.ToString(), out var itemId))
                {
                    itemIds = new[] { itemId };
                }
            }

            // count tallies ids that parse as integers; n tallies every non-blank id. The two are
            // compared after the loop.
            int count = 0;
            int n = 0;

            if (itemIds == null)
            {
                throw new Exception("GetListItems: Query not processed. Item ids is null");
            }

            foreach (var id in itemIds)
            {
                // Empty pieces left by a trailing or doubled delimiter are not items.
                if (id is string && string.IsNullOrWhiteSpace((string)id))
                {
                    continue;
                }

                n++;

                // A non-numeric piece raises n but not count. It is skipped here, so the remaining
                // ids are still processed.
                if (int.TryParse(id?.ToString(), out var _itemId))
                {
                    count++;

                    try
                    {
                        var _item = list.GetItemById(_itemId.ToString());
                        // Only HasUniqueRoleAssignments is loaded, and the query must run before
                        // the property is read.
                        var ctx = ExecutionContext.AppPrincialContext;
                        ctx.Load(_item, itm => itm.HasUniqueRoleAssignments);
                        await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

                        if (_item.HasUniqueRoleAssignments)
                        {
                            // An item that already has unique permissions is still broken again;
                            // it is only logged.
                            WriteWarningToLogHistory(string.Format("A Item {0} has unique permissions, reset ...", _itemId), string.Empty);
                        }

                        // The first argument is copyRoleAssignments and the second clearSubscopes
                        // in CSOM, so the order here follows that signature.
                        _item.BreakRoleInheritance(CopyRoleAssignments, clearsubscopes);
                        // Inheritance is committed per item, so items handled before a later
                        // failure keep their new permissions.
                        await _item.Context.ExecuteQueryRetryAsync();

                        var outputs = new BreakItemPermissionsActionOutputs
                        {
                            ItemID = _itemId
                        };

                        // SetOutput is called once for each processed item.
                        SetOutput(outputs);

                        _item = null;
                    }
                    catch (Exception ex) { throw new Exception(string.Format("Item {0} was not valid. Message : {1}", _itemId, ex.Message), ex); }
                }
            }

            // Example: the pieces 3, x and 5 give n = 3 and count = 2. Items 3 and 5 are changed,
            // then this throws.
            if (count != n)
            {
                throw new Exception("EMAIL Source: INVALID ids");
            }
        }

        /// <summary>
        /// Hands the base class the typed data this instance was built with.
        /// </summary>
        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }
    }
}
