using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.AppendToField
{
    /// <summary>
    /// Settings of the two append actions that api/actions/runtestaction runs on an item: the item's
    /// column (internal name or title) and the value to append, both expressions.
    /// </summary>
    public abstract class AppendToFieldActionData : BaseActionData
    {
        [JsonProperty("FieldName")]
        public string FieldName { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressions = base.GetExpressionModels();
            expressions.Add(new ExpressionModel(FieldName));
            expressions.Add(new ExpressionModel(Value));
            return expressions;
        }
    }

    /// <summary>Appends a value to a choice column of the item.</summary>
    public class AppendToChoiceFieldActionData : AppendToFieldActionData
    {
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AppendToChoiceFieldAction(this, runnerData);
        }
    }

    /// <summary>Appends a line of text to a multi-line text column of the item.</summary>
    public class AppendToMultilineFieldActionData : AppendToFieldActionData
    {
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AppendToMultilineFieldAction(this, runnerData);
        }
    }
}
