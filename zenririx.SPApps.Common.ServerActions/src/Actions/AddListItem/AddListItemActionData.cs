/*
 * Configuration for adding a list item. It extends the shared list item settings with a target
 * folder path and hands itself to AddListItemAction for execution.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddListItem
{
	public class AddListItemActionData : ListItemActionData
	{
		public AddListItemActionData()
		{

		}

		[JsonProperty("Folder")]
		public string Folder
		{
			get;
			set;
		}

		public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
		{
			return new AddListItemAction(this, runnerData);
		}

		public override List<ExpressionModel> GetExpressionModels()
		{
			// Appending Folder makes its evaluated result available to the action, which reads it
			// under the Folder key.
			List<ExpressionModel> expressions = base.GetExpressionModels();
			expressions.Add(new ExpressionModel(Folder));
			return expressions;
		}
	}
}
