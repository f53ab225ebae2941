/*
 * Describes a triggered action for loop verification. The source entry is the list the trigger
 * watches, with ID for item-added triggers and the version label for item-updated triggers. Target
 * entries come from the enabled delete, add and update actions in the action's configurations, and
 * their URLs are made relative by combining the web's relative URL with each action's list URL.
 * VerifySelf is true only when an update-triggered action raises the version on its own list.
 */
using Newtonsoft.Json;
using zenririx.Common.ServiceData.BA;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerActions.Actions.UpdateListItem;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.API.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.TriggeringActions
{
    internal class TriggeredActionsAffectedModelManager : IAffectedModelManager
    {
        public AffectedModel GetAffectedModel(IRetrievableConfiguration configuration)
        {
            var actionConfig = configuration as TriggeredAction;
            // The target entries are built first because VerifySelf is derived from them.
            var affectedTargetListsModels = GetAffectedTargetListsModels(actionConfig);
            var affectedModel = new AffectedModel
            {
                ConfigurationName = $"Triggered Action '{actionConfig.Title}' on '{LoopVerificationManager.GetListDisplayUrl(actionConfig.TargetListUrl)}' ({TriggerTypeConvertHelper.ConvertToDisplayString(actionConfig.Trigger)})",
                AffectedSourceList = GetAffectedSourceListModel(actionConfig),
                AffectedTargetList = affectedTargetListsModels,
                VerifySelf = UpdatesOwnListWithVersionIncrease(actionConfig, affectedTargetListsModels),
            };
            return affectedModel;
        }

        private bool UpdatesOwnListWithVersionIncrease(TriggeredAction triggeredActionConfig, List<AffectedListModel> affectedTargetLists)
        {
            // Only configurations whose trigger includes item updates can qualify; any other
            // trigger returns false at once.
            if (!triggeredActionConfig.Trigger.HasFlag(TriggerType.OnItemUpdated))
            {
                return false;
            }

            // Both URLs are normalized and then compared without regard to case, so the same list
            // written with different casing still matches.
            var ownListUrl = LoopVerificationManager.NormalizeListUrl(triggeredActionConfig.TargetListUrl);

            return affectedTargetLists.Any(x => x.Fields.Contains(TriggerringActionsFieldConstants.FIELD_UIVersionLabel) &&
                    string.Equals(LoopVerificationManager.NormalizeListUrl(x.ListUrl), ownListUrl, StringComparison.OrdinalIgnoreCase));
        }

        private AffectedListModel GetAffectedSourceListModel(TriggeredAction triggeredActionConfig)
        {
            // trigger list
            var fields = new List<string>();

            // Trigger is a flags value, so a trigger set for both adding and updating yields ID
            // and the version label.
            if (triggeredActionConfig.Trigger.HasFlag(TriggerType.OnItemAdded))
            {
                fields.Add("ID");
            }

            if (triggeredActionConfig.Trigger.HasFlag(TriggerType.OnItemUpdated))
            {
                fields.Add(TriggerringActionsFieldConstants.FIELD_UIVersionLabel);
            }

            fields = fields.Distinct().ToList();

            // trigger list should contain Version - imporant to detect loops!
            var triggerListModel = new AffectedListModel
            {
                ListUrl = triggeredActionConfig.TargetListUrl,
                Fields = fields,
            };
            return triggerListModel;
        }

        private List<AffectedListModel> GetAffectedTargetListsModels(TriggeredAction triggeredActionConfig)
        {
            var result = new List<AffectedListModel>();

            var triggeredActionWebRelativeUrl = UrlUtility.GetRelativeUrl(triggeredActionConfig.WebUrl);
            // Rebuilds the action tree from each executing configuration's id, settings, parent id
            // and order, then turns it back into the list that the loops below filter.
            var actionsOrderedTree = ActionTypesProvider.ConvertActionsTreeToList(ActionTypesProvider.BuildActionsTree(triggeredActionConfig.ExecutingConfigurations.Select(ea => new ActionInfo(ea.Id, ea.ActionConfigurationInfo, ea.ParentActionId, ea.Order))), false);

            // deleting actions on lists
            foreach (var actionData in actionsOrderedTree.Where(x => x.GetActionType() == ActionTypes.DELETE_LIST_ITEM && !x.Disabled))
            {
                // Delete actions are read as list-level action data. Their ListUrl is combined
                // with the web's relative URL to form the target URL.
                var deleteListItemActionData = (ListActionData)actionData;
                var targetListRelativeUrl = UrlUtility.CombineUrl(triggeredActionWebRelativeUrl, deleteListItemActionData.ListUrl);
                // Only one delete entry is kept per list, since every delete adds the same
                // '<ItemDeleted>' marker. The description names the first delete action found for
                // that list.
                if (!result.Any(x => x.ListUrl == targetListRelativeUrl))
                {
                    var affectedTargetListModel = new AffectedListModel
                    {
                        Description = GetAffectedListModelDescription(deleteListItemActionData, $"deletes items in"),
                        ListUrl = targetListRelativeUrl,
                        Fields = new List<string>()
                        {
                            "<ItemDeleted>"
                        }
                    };
                    result.Add(affectedTargetListModel);
                }
            };

            // adding and updating on lists
            foreach (var actionData in actionsOrderedTree.Where(x => (x.GetActionType() == ActionTypes.ADD_LIST_ITEM || x.GetActionType() == ActionTypes.UPDATE_LIST_ITEM) && !x.Disabled))
            {
                // Add and update entries are not deduplicated, so two updates on one list give two
                // target entries, each with its own fields.
                var listItemActionData = (ListItemActionData)actionData;
                var fields = new List<string>();
                // Adding an item produces a new ID, so ID is listed as changed, matching what an
                // item-added trigger watches on its source list.
                if (actionData.GetActionType() == ActionTypes.ADD_LIST_ITEM)
                {
                    fields.Add("ID");
                }

                fields.AddRange(GetFieldsFromListItemAction(listItemActionData));
                var description = actionData.GetActionType() == ActionTypes.ADD_LIST_ITEM ? $"adds items to" : "updates items in";
                var updateListItemActionData = actionData as UpdateListItemActionData;
                // Only update actions set to UPDATEINCREASEVERSION add the version label, giving a
                // description such as Action 'Sync' updates items in 'Lists/Tasks' with version
                // increase.
                var shallIncrementVersion = updateListItemActionData != null && updateListItemActionData.UpdateBehavior == UpdateBehavior.UPDATEINCREASEVERSION;
                if (shallIncrementVersion)
                {
                    fields.Add(TriggerringActionsFieldConstants.FIELD_UIVersionLabel);
                }

                var targetListRelativeUrl = UrlUtility.CombineUrl(triggeredActionWebRelativeUrl, listItemActionData.ListUrl);
                var affectedTargetListModel = new AffectedListModel
                {
                    Description = GetAffectedListModelDescription(listItemActionData, description) + (shallIncrementVersion ? " with version increase" : string.Empty),
                    ListUrl = targetListRelativeUrl,
                    Fields = fields,
                };
                result.Add(affectedTargetListModel);
            };

            return result;
        }

        /// <summary>
        /// Uses reflection to find each property marked with a JsonProperty named FieldsData and
        /// returns the keys of its JSON object. A property that is null or not a JObject
        /// contributes nothing.
        /// </summary>
        private List<string> GetFieldsFromListItemAction(ListItemActionData actionData)
        {
            // find store field data properties
            var properties = actionData.GetType().GetProperties();
            var result = new List<string>();
            foreach (var pi in properties)
            {
                var attrs = pi.GetCustomAttributes(true);
                foreach (var attr in attrs)
                {
                    // look for a property with attribute JsonProperty declaring the FieldsData property
                    var jpa = attr as JsonPropertyAttribute;
                    if (jpa != null && jpa.PropertyName == "FieldsData")
                    {
                        // retrieve values from property
                        var jobject = pi.GetValue(actionData) as Newtonsoft.Json.Linq.JObject;
                        if (jobject != null)
                        {
                            foreach (var field in jobject)
                            {
                                // A key is kept only when the text of its value is not empty.
                                if (!string.IsNullOrEmpty(this.PrepareFieldValueAsString(field.Value.ToString())))
                                {
                                    result.Add(field.Key);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps null to an empty string, so the caller's emptiness check only ever sees a string.
        /// </summary>
        protected string PrepareFieldValueAsString(string fieldValue)
        {
            return fieldValue ?? string.Empty;
        }

        /// <summary>
        /// Produces text such as Action 'Title' deletes items in 'Lists/Tasks', using the action's
        /// own list URL rather than the combined one.
        /// </summary>
        private string GetAffectedListModelDescription(ListActionData actionData, string operation)
        {
            return "Action '" + actionData.Title + "' " + operation + " '" + actionData.ListUrl + "'";
        }
    }
}
