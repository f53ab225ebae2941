/*
 * Describes a triggered action for loop checks. The source entry is the action's own
 * TargetListUrl, with fields chosen by which trigger flags are set. The target entries come from
 * flattening the action's executing configurations into a list of actions; each enabled action
 * points at its own list, made relative to the web. Some action kinds report only "ID", while
 * others report the columns named in their FieldsData JSON, read by reflection. VerifySelf is
 * never set, so the loop manager does not test a triggered action against itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.Common.ServiceData.BA;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.TriggeringActions
{
    internal class TriggeredActionsAffectedModelManager: IAffectedModelManager
    {
        /// <summary>
        /// Gets the affected model.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        public AffectedModel GetAffectedModel(DataAccess.Entities.IRetrievableConfiguration configuration)
        {
            var triggeredActionConfig = configuration as TriggeredAction;

            var possibleSourceListFields =
                GetAffectedSourceListModel(triggeredActionConfig);

            var affectedListModel = new AffectedModel()
            {
                ConfigurationName = "Triggered Action '" + triggeredActionConfig.Title + "'",
                AffectedSourceList = possibleSourceListFields,
                AffectedTargetList = GetAffectedTargetListsModels(triggeredActionConfig)
            };

            return affectedListModel;
        }

        /// <summary>
        /// Gets the affected source list model.
        /// </summary>
        /// <param name="triggeredActionConfig">The triggered action configuration.</param>
        /// <returns></returns>
        private AffectedListModel GetAffectedSourceListModel(TriggeredAction triggeredActionConfig)
        {
            var fields = new List<string>();
            // Trigger is a flags value, so both checks can succeed: creation is represented by
            // "ID" and saving by the version label field. A trigger with neither flag leaves the
            // list empty, which can never share a field with any target.
            if (triggeredActionConfig.Trigger.HasFlag(zenririx.Common.ServiceData.TriggeringActions.TriggeredActions.TriggerType.NewItemCreated))
            {
                fields.Add("ID");
            }
            if (triggeredActionConfig.Trigger.HasFlag(zenririx.Common.ServiceData.TriggeringActions.TriggeredActions.TriggerType.ItemIsSaved))
            {
                fields.Add(TriggerringActionsFieldConstants.FIELD_UIVersionLabel);
            }

            // Removes repeats so that each field name appears once.
            fields = fields.Distinct().ToList();

            var affectedListModel = new AffectedListModel()
            {
                ListUrl = triggeredActionConfig.TargetListUrl,
                Fields = fields
            };

            return affectedListModel;
        }

        /// <summary>
        /// Gets the affected target lists models.
        /// </summary>
        /// <param name="triggeredActionConfig">The triggered action configuration.</param>
        /// <returns></returns>
        private List<AffectedListModel> GetAffectedTargetListsModels(TriggeredAction triggeredActionConfig)
        {
            List<AffectedListModel> targetListsModels = new List<AffectedListModel>();

            // Each target ListUrl is this web-relative path joined with the action's ListUrl, and
            // that joined value is what HasRelation compares against other models' source URLs.
            var webRelativeUrl = UrlUtility.GetRelativeUrl(triggeredActionConfig.WebUrl);
            // Each executing configuration is wrapped with its id, parent id and order, built into
            // a tree and flattened back into one list, which is then filtered by action type.
            var actionsList = ActionTypesProvider.ConvertActionsTreeToList(
                ActionTypesProvider.BuildActionsTree(triggeredActionConfig.ExecutingConfigurations.Select(ea => new ActionInfo(
                     ea.Id, ea.ActionConfigurationInfo, ea.ParentActionId, ea.Order)
                )), false);

            // Enabled list-item actions are read as ListActionData and contribute a target entry
            // whose only field is "ID".
            var listItemActions = actionsList.Where(x => x.GetActionType() == ActionTypes.ListItem && !x.Disabled).ToList();
            foreach (var listItemAction in listItemActions)
            {
                var info = (ListActionData)listItemAction;
                if (targetListsModels.Count == 0 || targetListsModels.Any(x => x.ListUrl != info.ListUrl))
                {
                    var relativeListUrl = UrlUtility.CombineUrl(webRelativeUrl, info.ListUrl);
                    var targetListsModel = new AffectedListModel()
                    {
                        Description = GetAffectedListModelDescription(info, triggeredActionConfig),
                        ListUrl = relativeListUrl,
                        Fields = new List<string>
                        {
                            "ID"
                        }
                    };
                    targetListsModels.Add(targetListsModel);
                }
            }


            // Enabled List and File actions are read as ListItemActionData and each adds one
            // target entry; File actions list "ID" first, followed by the FieldsData column names.
            var listActions = actionsList.Where(x => (x.GetActionType() == ActionTypes.List || x.GetActionType() == ActionTypes.File) && !x.Disabled).ToList();
            foreach (var listAction in listActions)
            {
                var info = (ListItemActionData)listAction;

                var fields = new List<string>();
                if (listAction.GetActionType() == ActionTypes.File)
                {
                    fields.Add("ID");
                }

                fields.AddRange(GetFieldsFromListItemAction(info));

                var relativeListUrl = UrlUtility.CombineUrl(webRelativeUrl, info.ListUrl);
                var targetListsModel = new AffectedListModel()
                {
                    Description = GetAffectedListModelDescription(info, triggeredActionConfig),
                    ListUrl = relativeListUrl,
                    Fields = fields
                };

                targetListsModels.Add(targetListsModel);
            }


            return targetListsModels;
        }

        /// <summary>
        /// Gets the fields from list item action.
        /// </summary>
        /// <param name="actionData">The action data.</param>
        /// <returns></returns>
        private List<string> GetFieldsFromListItemAction(ListItemActionData actionData)
        {
            // Scans the runtime type's public properties for one whose JsonProperty name is
            // "FieldsData" and treats its value as a JSON object that maps column names to values.
            var properties = actionData.GetType().GetProperties();
            var fieldsList = new List<string>();
            foreach (var property in properties)
            {
                var attrs = property.GetCustomAttributes(true);
                foreach (var attr in attrs)
                {
                    var jsonProp = attr as JsonPropertyAttribute;
                    if (jsonProp != null)
                    {
                        var jsonPropertyName = jsonProp.PropertyName;
                        if (jsonPropertyName == "FieldsData")
                        {
                            var dd = property.GetValue(actionData);

                            var fieldsData = (JObject)dd;

                            // A column is kept only when its value's string form is non-empty,
                            // e.g. {"Title":"Done","Status":""} yields ["Title"].
                            foreach (var keyValuePair in fieldsData)
                            {
                                if (!string.IsNullOrEmpty(PrepareFieldValueAsString(keyValuePair.Value.ToString())))
                                {
                                    fieldsList.Add(keyValuePair.Key);
                                }
                            }
                        }
                    }
                }
            }

            return fieldsList;
        }

        /// <summary>
        /// Prepares the field value as string.
        /// </summary>
        /// <param name="fieldValue">The field value.</param>
        /// <returns></returns>
        protected string PrepareFieldValueAsString(string fieldValue)
        {
            // Maps null to an empty string and returns any other value unchanged.
            return fieldValue ?? string.Empty;
        }

        /// <summary>
        /// Gets the affected source list model description.
        /// </summary>
        /// <param name="actionData">The action data.</param>
        /// <param name="triggeredActionConfig">The triggered action configuration.</param>
        /// <returns></returns>
        private string GetAffectedListModelDescription(ListActionData actionData, TriggeredAction triggeredActionConfig)
        {
            // The first part of the description comes from the triggered action's own
            // TargetListUrl, not the action's list. It is the text from the last slash, or from
            // the last "Lists" onward when present, e.g. "/sites/a/Lists/Tasks" gives
            // "Lists/Tasks".
            string triggeredActionConfigTargetListUrl = triggeredActionConfig.TargetListUrl;
            string triggeredActionModelSourceListUrl = triggeredActionConfigTargetListUrl.Substring(triggeredActionConfigTargetListUrl.LastIndexOf("/"));
            if (triggeredActionConfigTargetListUrl.Contains("Lists"))
            {
                triggeredActionModelSourceListUrl = triggeredActionConfigTargetListUrl.Substring(triggeredActionConfigTargetListUrl.LastIndexOf("Lists"));
            }

            // A full result reads 'Lists/Tasks', action 'Archive item' for the list
            // 'Lists/Archive', where the last part is the action's ListUrl as stored, before it is
            // combined with the web URL.
            return "'" + triggeredActionModelSourceListUrl + "', action '" + actionData.Title + "' for the list '" +
                   actionData.ListUrl + "'";
        }
    }
}
