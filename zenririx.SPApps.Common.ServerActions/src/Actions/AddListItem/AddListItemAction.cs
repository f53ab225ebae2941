/*
 * Creates a SharePoint list item, or a folder when the configured content type is a folder type,
 * from evaluated expressions. ExecuteSpecificListActionAsync converts the evaluation results into
 * writable field values and reads the target folder path. AddListItem then builds the creation
 * info, applies the field values, commits in one query and publishes the new item's id and link as
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

using Microsoft.SharePoint.Client;

using zenririx.CSOM.DataProviders;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddListItem
{
	public class AddListItemAction : ListItemAction
	{
		public AddListItemAction(AddListItemActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
		{
			ActionData = actionData;
		}

		/// <summary>
		/// Only available in the AdditemActionCase 
		/// </summary>
		protected AddListItemActionData ActionData { get; set; }

		protected override async Task ExecuteSpecificListActionAsync(List list, ListItem item, List<ExpressionEvaluationResult> evaluationResults)
		{
			List<Field> fields = ListDataProvider.LoadListFields(list);
			// Removing not writable
			fields = FieldsManager.PrepareFields(fields);

			Dictionary<string, ExpressionEvaluationResult> valuesResults = GetEvaluationResultModel(evaluationResults);

			var convertersConfiguration = new SetConvertersConfiguration
			{
				Context = ExecutionContext.ClientContext,
				ValuesResults = valuesResults,
				ListId = list.Id,
				Fields = fields,
				ConverterType = ConverterTypes.WRITE
			};

			// The converters run in WRITE mode against only the fields left by PrepareFields.
			var fieldValues = await ExpressionsValuesManager.ExecuteSetConvertersAsync(convertersConfiguration);


			var folderPath = valuesResults[nameof(AddListItemActionData.Folder)].EvaluationResult?.ToString();
			await AddListItem(list, fieldValues, folderPath);
		}

		private async Task AddListItem(List list, List<FieldValue> fieldValues, string folderPath)
		{
			var itemCreateInfo = new ListItemCreationInformation();

			var fieldsUpdateDictionary = new Dictionary<string, string>
			{
				{ "ContentTypeId", ActionData.ContentTypeId }
			};

			if (IsFolderContentType(ActionData.ContentTypeId))
			{
				// The folder's name comes from the Title field value, so a Title field must be
				// among the converted values or First throws.
				var groupName = fieldValues.Where(f => f.Field.InternalName == "Title").First().Value.EvaluationResult?.ToString();

				itemCreateInfo.UnderlyingObjectType = FileSystemObjectType.Folder;
				itemCreateInfo.LeafName = groupName;

				fieldsUpdateDictionary.Add("FileLeafRef", groupName);

				list.EnableFolderCreation = true;
			}

			// An empty, whitespace or "/" path means the list root, so FolderUrl stays unset.
			if (!string.IsNullOrWhiteSpace(folderPath) && folderPath != "/")
			{
				var absolutePath = GetAbsolutePath(list, folderPath);

				itemCreateInfo.FolderUrl = absolutePath;
			}

			var listItem = list.AddItem(itemCreateInfo);

			foreach (var value in fieldValues)
			{
				var internalName = value.Field.InternalName;
				var expressionValue = value.Value.EvaluationResult;
				// Only values produced by an expression are written; the rest are left out of the
				// update.
				if (value.Value.EvaluatedWithExpression)
				{
					fieldsUpdateDictionary.Add(internalName, expressionValue?.ToString());
				}
			}

			// All collected values, including ContentTypeId and any folder leaf name, are set
			// together before the single commit.
			SetFieldValues(listItem, fieldsUpdateDictionary, UpdateBehavior.UPDATEOVERWRITEVERSION);

			ExecutionContext.AppPrincialContext.Load(listItem);
			// 1 call
			await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();

			// An id of 0 after the query means the server did not create the item.
			if (listItem.Id == 0)
				throw new Exception("List item has not been created, this could indicate that you have a required column not populated, please verify that all required columns of the list have been mapped.");

			var itemID = listItem.Id;
			var outputs = new AddListItemActionOutputs
			{
				ItemID = itemID,
				ItemLink = GetItemLink(list, itemID)
			};

			SetOutput(outputs);

			// Version tracking is optional and runs only when a handler is present.
			ListItemVersionHandler?.SaveListItemVersionValue(listItem, list);
		}

		protected override BaseActionData GetActionData()
		{
			return ActionData;
		}

		string GetAbsolutePath(List list, string relativePathCandidate)
		{
			// For root folder /sites/a/Lists/Tasks/ and candidate /Archive/Old this builds
			// /sites/a/Lists/Tasks/Archive/Old; a missing folder throws rather than being created.
			string expectedFolderAbsolutePath = list.RootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + relativePathCandidate.TrimStart('/');
			var folder = new FolderDataProvider(ExecutionContext.AppPrincialContext).TryGetFolderByServerRelativeUrl(expectedFolderAbsolutePath);
			if (folder != null)
			{
				return folder.ServerRelativeUrl;
			}
			else
			{
				throw new Exception("Existing path to folder " + expectedFolderAbsolutePath + " is unavailable");
			}
		}
	}
}
