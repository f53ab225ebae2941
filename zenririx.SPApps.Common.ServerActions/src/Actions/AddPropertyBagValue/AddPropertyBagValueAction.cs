/*
 * Writes one key and value into a web's property bag, optionally marking the key as indexed.
 * ExecuteActionAsync evaluates the key, value, site url and index flag into the private model, and
 * rejects a missing key, value or path. AddPropertyBagValue then reads the current property bag,
 * updates it and writes it back. The model is held in a field, so ExecuteActionAsync must fill it
 * before AddPropertyBagValue runs.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint.Client;

using zenririx.CSOM.DataProviders;
using zenririx.CSOM.Extensions;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddPropertyBagValue
{
	public class AddPropertyBagValueAction : BaseAction
	{
		AddPropertyBagValueActionData _actionData = null;
		PropertyBagValueModel _model = null;

		/// <summary>
		/// Only available in the AddPropertyBagValueActionCase 
		/// </summary>
		protected AddPropertyBagValueActionData ActionData
		{
			get { return _actionData; }
			set { _actionData = value; }
		}

		public AddPropertyBagValueAction(AddPropertyBagValueActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
		{
			ActionData = actionData;
		}

		protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
		{
			this.EnsureConnectorTrusted();

			Dictionary<string, ExpressionEvaluationResult> results = this.GetEvaluationResultModel(evaluationResults);

			_model = new PropertyBagValueModel
			{
				PropertyBagKey = results[nameof(ActionData.PropertyKey)].EvaluationResult?.ToString(),
				PropertyBagValueToAdd = results[nameof(ActionData.PropertyValue)].EvaluationResult?.ToString(),
				Path = results[nameof(ActionData.SiteUrl)].EvaluationResult?.ToString(),
				Indexed = this.GetBooleanFromExpression(results[nameof(ActionData.IndexValue)].EvaluationResult?.ToString())
			};

			if (!IsPropertySet(_model.PropertyBagKey))
			{
				throw new Exception("No PropertyBagKey value provided");
			}

			if (!IsPropertySet(_model.PropertyBagValueToAdd))
			{
				throw new Exception("No PropertyBagValueToAdd value provided");
			}

			if (!IsPropertySet(_model.Path))
			{
				throw new Exception("No Path value provided");
			}

			try
			{
				await AddPropertyBagValue();
			}
			catch (Exception ex)
			{
				// Any failure while updating is rethrown with a fixed prefix, keeping the original
				// exception as the inner one.
				throw new Exception("Failed to add a new value to the Property Bag of the web. Error: " + ex.Message, ex);
			}
		}

		async Task AddPropertyBagValue()
		{
			var webDataProvider = new WebDataProvider(ExecutionContext.ClientContext);
			PropertyValues value = await webDataProvider.GetPropertyBagValuesAsync();

			// Assigning by key overwrites an existing value for the same key.
			value[_model.PropertyBagKey] = _model.PropertyBagValueToAdd;
			if (_model.Indexed)
			{
				// The key is registered as indexed only after its value is set, and only when the
				// index flag is true.
				value.AddIndexedPropertyKey(_model.PropertyBagKey);
			}

			// The whole collection read above, with the change applied, is handed back in one
			// call.
			webDataProvider.SetPropertyBagValues(value);

		}

		private sealed class PropertyBagValueModel
		{
			public string PropertyBagKey { get; set; }
			public string PropertyBagValueToAdd { get; set; }
			public string Path { get; set; }
			public bool Indexed { get; set; }
		}
	}
}
