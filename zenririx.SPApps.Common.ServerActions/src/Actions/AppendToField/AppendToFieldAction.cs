using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.AppendToField
{
    /// <summary>
    /// Appends the evaluated value to a column of the item the action runs on and outputs the
    /// column's new value as Value. A test execution (api/actions/runtestaction) only outputs it and
    /// leaves the item unchanged.
    /// </summary>
    public abstract class AppendToFieldAction : BaseAction
    {
        protected AppendToFieldAction(AppendToFieldActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
        }

        /// <summary>The column's value with value appended; throws for a column of another type.</summary>
        protected abstract object Append(Field field, object currentValue, string value);

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var results = GetEvaluationResultModel(evaluationResults);
            var fieldName = results[nameof(AppendToFieldActionData.FieldName)].EvaluationResult?.ToString();
            var value = results[nameof(AppendToFieldActionData.Value)].EvaluationResult?.ToString() ?? string.Empty;
            if (!IsPropertySet(fieldName))
            {
                throw new Exception("No FieldName value provided");
            }

            var field = item.ParentList.Fields.GetByInternalNameOrTitle(fieldName);
            item.Context.Load(field);
            item.Context.Load(item);
            await item.Context.ExecuteQueryRetryAsync();

            var newValue = Append(field, item[field.InternalName], value);
            if (!ContextData.TestExecution)
            {
                item[field.InternalName] = newValue;
                item.Update();
                await item.Context.ExecuteQueryRetryAsync();
            }

            SetOutput(new AppendToFieldActionOutputs { Value = newValue });
        }

        private sealed class AppendToFieldActionOutputs
        {
            public object Value { get; set; }
        }
    }

    /// <summary>
    /// A multi-choice column keeps its values and gets the value added (once); a single choice column
    /// holds one value, so the value takes its place.
    /// </summary>
    public class AppendToChoiceFieldAction : AppendToFieldAction
    {
        public AppendToChoiceFieldAction(AppendToChoiceFieldActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
        }

        protected override object Append(Field field, object currentValue, string value)
        {
            switch (field.TypeAsString)
            {
                case "MultiChoice":
                    var values = (currentValue as IEnumerable<string> ?? Enumerable.Empty<string>()).ToList();
                    if (!values.Contains(value))
                    {
                        values.Add(value);
                    }
                    return values.ToArray();
                case "Choice":
                    return value;
                default:
                    throw new Exception($"The column {field.InternalName} is not a choice column.");
            }
        }
    }

    /// <summary>The text is added as a new line after the column's text.</summary>
    public class AppendToMultilineFieldAction : AppendToFieldAction
    {
        public AppendToMultilineFieldAction(AppendToMultilineFieldActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
        }

        protected override object Append(Field field, object currentValue, string value)
        {
            if (field.TypeAsString != "Note")
            {
                throw new Exception($"The column {field.InternalName} is not a multi-line text column.");
            }
            var text = currentValue as string;
            return string.IsNullOrEmpty(text) ? value : text + "\n" + value;
        }
    }
}
