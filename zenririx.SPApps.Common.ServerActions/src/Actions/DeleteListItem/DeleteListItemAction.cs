/*
 * Deletes or recycles one or more SharePoint list items whose ids come from evaluated expressions.
 * ExecuteSpecificListActionAsync maps the evaluation results by name and hands them to
 * DeleteListItemAsync. That method turns the id value into a sequence, queues a Recycle or
 * DeleteObject call per id, then sends the batch through the app principal context. Every id must
 * parse as an integer, or the batch is not sent and an exception is thrown.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.DeleteListItem
{
    public class DeleteListItemAction : ListItemAction
    {
        private const string LOCALIZED_EXCEPTION_NOITEMSELECTED = "No item to delete: the item id is missing or is not a number.";

        protected DeleteListItemActionData ActionData { get; set; }

        public DeleteListItemAction(DeleteListItemActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected override async Task ExecuteSpecificListActionAsync(List list, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // Nothing is deleted unless the evaluation results pass BaseCheckIfCrash.
            if (evaluationResults.BaseCheckIfCrash())
            {
                var result = GetEvaluationResultModel(evaluationResults);
                await DeleteListItemAsync(list, result);
            }
        }

        private async Task DeleteListItemAsync(List list, Dictionary<string, ExpressionEvaluationResult> results)
        {
            var _isRecycle = false;
            // A missing or unparseable value leaves _isRecycle false, so items are deleted
            // permanently rather than recycled.
            bool.TryParse(results[nameof(ActionData.MoveToRecycleBin)].EvaluationResult?.ToString(), out _isRecycle);
            var _listItem = results[nameof(ActionData.ListItemId)].EvaluationResult;
            IEnumerable _listOfID = null;
            // The string test must come first, because a string is also IEnumerable and would
            // otherwise be walked character by character.
            if (_listItem is string)
                _listOfID = ListActionDataManager.splitListItemIdsRegex.Split(_listItem as string);
            else if (_listItem is IEnumerable)
                _listOfID = _listItem as IEnumerable;
            else
            {
                int _id = -1;
                if (int.TryParse(_listItem?.ToString(), out _id))
                    _listOfID = new List<int>() { _id };
            }
            int _deleteNothing = 0;
            int _listCount = 0;
            if (_listOfID == null)
                throw new Exception(string.Format(LOCALIZED_EXCEPTION_NOITEMSELECTED, new object[] { }));

            // Every element counts toward _listCount, but only integer-parsable ones are queued;
            // for {3, "x", 5} the counts end at 3 and 2.
            foreach (var id in _listOfID)
            {
                _listCount++;
                if (int.TryParse(id?.ToString(), out int newid))
                {
                    var _listItemtodel = list.GetItemById(newid.ToString());
                    _deleteNothing++;
                    if (_isRecycle)
                        _listItemtodel.Recycle();
                    else
                        _listItemtodel.DeleteObject();
                }
            }
            // Any unparsed id makes the counts differ, so the queued calls are not sent and the
            // exception is thrown; an empty sequence gives 0 == 0 and sends an empty batch.
            if (_deleteNothing == _listCount)
            {
                await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
            }
            else
                throw new Exception(string.Format(LOCALIZED_EXCEPTION_NOITEMSELECTED, new object[] { }));
        }


        protected override BaseActionData GetActionData()
        {
            return ActionData;
        }
    }
}
