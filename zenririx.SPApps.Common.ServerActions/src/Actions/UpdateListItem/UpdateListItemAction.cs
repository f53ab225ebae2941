/*
 * Updates existing SharePoint list items through CSOM using the results of evaluated expressions.
 * Execution loads and prepares the list's fields and converts the evaluated values into field
 * values. It then resolves the target item IDs and loads all those items in one query. For each
 * item it writes only the values that differ from the current ones, then sends the queued updates
 * together. The parsed update behavior picks the converter set and is also passed on to
 * SetFieldValues. The data class supplies the executor and adds the item-ID expression to those
 * the runner evaluates.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.CSOM.Normalizers;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerActions.Actions.CreateListItem;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument;
using zenririx.SPApps.Common.ServerActions.Actions.IncreaseCounter;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.Actions.ReadManageUserInfo;
using zenririx.SPApps.Common.ServerActions.Actions.SendMail;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.UpdateListItem
{
    public class UpdateListItemAction : ListItemAction
    {
        private UpdateListItemActionData _ActionData;

        /// <summary>
        /// Parsed once in the constructor; read by GetConverter, by the accelerator check and by
        /// SetFieldValues.
        /// </summary>
        private UpdateBehavior UpdateBehavior;
        /// <summary>
        /// Taken from the runner's placeholder provider and checked against the update behavior
        /// before any work is done.
        /// </summary>
        private ExpressionAcceleratorType AcceleratorToUse;

        public UpdateListItemAction(UpdateListItemActionData actionData, ExecuteActionsRunnerData runnerData) :
            base(actionData, runnerData)
        {
            this.ActionData = actionData;
            // The enum is converted through its name, so the behavior from the action data must
            // name a member of UpdateBehavior.
            this.UpdateBehavior = EnumUtil.ParseEnum<UpdateBehavior>(this.ActionData.UpdateBehavior.ToString());
            this.AcceleratorToUse = runnerData.EvaluatePlaceholderModel.PlaceHoldersProvider.AcceleratorsToUseIn;
        }

        protected UpdateListItemActionData ActionData
        {
            get
            {
                return this._ActionData;
            }

            set
            {
                this._ActionData = value;
            }
        }

        /// <summary>
        /// The update runs only when its expressions were evaluated.
        /// </summary>
        private bool CheckAttachment(List<ExpressionEvaluationResult> evaluationResults)
        {
            return evaluationResults.IsNotEmpty();
        }

        protected override BaseActionData GetActionData()
        {
            return this.ActionData;
        }

        protected override async Task ExecuteSpecificListActionAsync(List list, ListItem item,
            List<ExpressionEvaluationResult> evaluationResults)
        {
            // An empty result list makes the whole action a no-op that returns without error.
            if (CheckAttachment(evaluationResults))
            {
                // The days-difference accelerator cannot be combined with a version-increasing
                // update, so this fails before any field is loaded or any item is touched.
                if (AcceleratorToUse == ExpressionAcceleratorType.DATEBYDAYSDIFFERENCE && UpdateBehavior == UpdateBehavior.UPDATEINCREASEVERSION)
                {
                    throw new Exception($"Impossible to update version has needed accelerator to get placeholder was used.");
                }
                var needFields = this.ListDataProvider.LoadListFields(list);
                // The prepared fields are the ones the set converters map evaluated results onto.
                needFields = this.FieldsManager.PrepareFields(needFields);
                var fieldsModel = GetEvaluationResultModel(evaluationResults);
                var valuesConfiguration = new SetConvertersConfiguration
                {
                    Context = ExecutionContext.ClientContext,
                    ValuesResults = fieldsModel,
                    ListId = list.Id,
                    Fields = needFields,
                    ConverterType = GetConverter()
                };
                var fieldValues = await ExpressionsValuesManager.ExecuteSetConvertersAsync(valuesConfiguration);
                // The target IDs are read from the result stored under the create-item action's
                // ItemID output key. It may be a delimited string, an enumerable or a single
                // number.
                var itemIdResult = fieldsModel[CreateListItemActionOutputs.ItemID].EvaluationResult;
                var items = await this.GetListItems(list, itemIdResult);
                // Null means at least one ID entry could not be parsed; in that case no item is
                // updated at all.
                if (items != null)
                {
                    await SetValues(fieldValues, items, list);
                }
                else
                {
                    throw new Exception("Item not found in the list");
                }
            }
        }

        /// <summary>
        /// Each parseable ID queues a GetItemById plus Load on the app-principal context, and one
        /// query then fetches them all. For example, a string that splits into "3", "x" and "5"
        /// counts three entries but yields two items, so the method returns null and no query is
        /// sent. With a null or unparseable scalar, both counts are zero, so an empty list comes
        /// back after the query runs.
        /// </summary>
        private async Task<List<ListItem>> GetListItems(List list, object itemIdResult)
        {
            try
            {
                List<ListItem> listItems = new List<ListItem>();
                IEnumerable idsList = null;
                // The string case is tested before IEnumerable, because a string is itself
                // enumerable and would otherwise be walked character by character.
                if (itemIdResult is string)
                {
                    idsList = ListActionDataManager.splitListItemIdsRegex.Split(itemIdResult as string);
                }
                else if (itemIdResult is IEnumerable) 
                {
                    idsList = itemIdResult as IEnumerable;
                }
                else
                {
                    if (int.TryParse(itemIdResult?.ToString(), out var itemId))
                    {
                        idsList = new List<int>() { itemId };
                    }
                }

                var idsCount = 0;
                if (idsList != null)
                { 
                    foreach(var id in idsList)
                    {
                        idsCount++;
                        if (int.TryParse(id?.ToString(), out var notNullId))
                        {
                            ListItem listItem = list.GetItemById(notNullId.ToString());
                            listItems.Add(listItem);
                            ExecutionContext.AppPrincialContext.Load(listItem);
                        }
                    }
                }

                // Every counted entry must have produced an item; a partial set is rejected rather
                // than updated.
                if (listItems.Count == idsCount)
                {
                    await this.ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
                    return listItems;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the query itself, is rethrown with a resource-formatted
                // message carrying only the original exception's message.
                throw new Exception(string.Format(Resources.GetStringAndMapException(Resources.Manager_UpdateListItem_ItemFetch_Error_f, Resources.RSTag_MessageFullyVisibleForEndUsersAsIs), e.Message));
            }
        }

        private async Task SetValues(List<FieldValue> fieldValues, List<ListItem> items, List list)
        {
            // Items are processed one after another, and each call only stages values on its item.
            foreach (var listItem in items)
            {
                await SetItemValues(listItem, fieldValues, list);
            }
            // The items' updates are queued on the context; send them.
            await ExecutionContext.AppPrincialContext.ExecuteQueryRetryAsync();
        }

        private async Task SetItemValues(ListItem listItem, List<FieldValue> fieldValues, List list)
        {
            Dictionary<string, string> nextItemData = new Dictionary<string, string>();
            // Raw values are built only for fields whose current value on the loaded item is
            // non-null. A field that is null there gets no converter, so it falls into the
            // unconditional write below.
            var fieldData = fieldValues.Where(field => listItem.FieldValues[field.Field.InternalName] != null).Select(field => new FieldRawValue() { Field = field.Field, Value = listItem.FieldValues[field.Field.InternalName] }).ToList();
            var converters = await ExpressionsValuesManager.BuildConvertersAsync(fieldData, GetConverter(), list.Id, ExecutionContext.ClientContext);
            foreach (var field in fieldValues)
            {
                var fieldName = field.Field.InternalName;
                var val = field.Value.EvaluationResult?.ToString();
                // Results not produced by an expression are skipped, which leaves those fields
                // unchanged.
                if (field.Value.EvaluatedWithExpression)
                {
                    if (field.Field.TypeAsString == Constants.DATETIME_TYPE && !IsFolderContentType(ActionData.ContentTypeId)
                        && !string.IsNullOrWhiteSpace(val) && listItem.FieldValues[fieldName] != null)
                    {
                        // The value is trimmed before the suffix comparison, so a trailing space
                        // does not hide a matching zone. Empty values are written as is.
                        val = val.Trim();
                        string initialValue = listItem.FieldValues[fieldName].ToString();
                        // Everything from the last Constants.TIMEZONE_COLON to the end of the
                        // string is treated as the zone suffix. A current value without that
                        // marker skips the adjustment.
                        int initailTimezoneColonPossiton = initialValue.LastIndexOf(Constants.TIMEZONE_COLON);
                        if (0 <= initailTimezoneColonPossiton)
                        {
                            string initailTimezone = initialValue.Substring(initailTimezoneColonPossiton);
                            int newTimezoneColonPossiton = val.LastIndexOf(Constants.TIMEZONE_COLON);
                            // Appends the original zone when the evaluated value has none, or
                            // replaces a different one, compared case-insensitively, so the date
                            // keeps the item's original zone.
                            if ((-1 == newTimezoneColonPossiton) || (val.Substring(newTimezoneColonPossiton).ToLower() != initailTimezone.ToLower()))
                            {
                                // For example, a current value ending in zone Z and an evaluated
                                // value ending in zone W becomes the evaluated text up to its
                                // marker followed by Z. If the evaluated value has no marker, Z is
                                // simply appended.
                                val = (-1 == newTimezoneColonPossiton ? val : val.Substring(0, newTimezoneColonPossiton)) + initailTimezone;
                            }
                        }
                    }
                    // Converters are matched by internal name, and the first match wins.
                    var converter = converters.Where(conv => conv.FieldInternalName == fieldName).FirstOrDefault();
                    if (converter != null)
                    {
                        var normalizedval = converter.ValueConverter.Convert() as string;
                        // The evaluated value is compared with the converter's normalized current
                        // value, so a field whose value would not change is not written.
                        if (converter.ValueConverter.UpdateNeeded(val, normalizedval))
                        {
                            // Each internal name may appear only once in fieldValues, since
                            // Dictionary.Add throws on a repeated key.
                            nextItemData.Add(fieldName, val);
                        }
                    }
                    else 
                    {
                        nextItemData.Add(fieldName, val);
                    }
                }
            }
            // Stages the collected values according to the update behavior; SetValues sends them
            // afterwards.
            SetFieldValues(listItem, nextItemData, UpdateBehavior);
        }

        /// <summary>
        /// A system update uses the Edit converter set and any other behavior uses All. The same
        /// choice is used for the set converters and the per-item converters, so both agree.
        /// </summary>
        private ConverterTypes GetConverter()
        {
            if (this.UpdateBehavior == UpdateBehavior.SYSTEMUPDATE)
            {
                return ConverterTypes.Edit;
            }
            return ConverterTypes.All;
        }
    }

    public class UpdateListItemActionData : ListItemActionData
    {
        [JsonProperty("ListItemId")]
        public string ListItemId
        {
            get;
            set;
        }

        [JsonProperty("UpdateBehavior")]
        public UpdateBehavior UpdateBehavior
        {
            get;
            set;
        }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new UpdateListItemAction(this, runnerData);
        }

        /// <summary>
        /// The item-ID expression is appended after the base expressions so it is evaluated
        /// together with them.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressions = base.GetExpressionModels();
            expressions.Add(new ExpressionModel(this.ListItemId));
            return expressions;
        }
    }

    /// <summary>
    /// Holds an optional item ID and a relative item link, each exposed through a plain property
    /// over a private field.
    /// </summary>
    public class UpdateListItemActionOutputs
    {
        private Nullable<int> ListItemID;
        private String RelativeListItemLink;

        public UpdateListItemActionOutputs()
        { }

        public Nullable<int> ItemID
        {
            get
            {
                return this.ListItemID;
            }

            set
            {
                this.ListItemID = value;
            }
        }

        public String ItemLink
        {
            get
            {
                return this.RelativeListItemLink;
            }

            set
            {
                this.RelativeListItemLink = value;
            }
        }
    }
}
