/*
 * Runs list-item actions: ExecuteListActionAsync loads the target list from the action data's URL
 * and passes it, with the item and evaluation results, to ExecuteSpecificListActionAsync, which
 * does nothing unless a subclass overrides it. If the list loads as null, the specific step is
 * skipped. Helpers let subclasses write field values, either through ParseAndSetFieldValue with
 * SystemUpdate or through ValidateUpdateListItem, and build a display-form link for an item. The
 * evaluation override expands the FieldsData JSON object into one value per field and records each
 * field's "FieldsData.<key>" name in fieldActionProps and dataActionProps.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon
{
    using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
    using zenririx.SPApps.Common.ServerActions.ActionsRunner;
    using zenririx.SPApps.Common.ServerAPI.Utilities;
    using zenririx.SPApps.Common.ServerExpressions;
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    public class ListItemAction : ListAction
    {
        private ListActionData actionData;
        /// <summary>
        /// Holds "FieldsData.&lt;key&gt;" names added by ProcessEvaluationActionDataProperties; it
        /// is only appended to, and the whole list is added to dataActionProps each time.
        /// </summary>
        protected List<string> fieldActionProps;
        private FieldsManager fieldsManager;

        public ListItemAction(ListActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            this.fieldActionProps = new List<string>();
            this.ActionData = actionData;
            this.FieldsManager = new FieldsManager();
            // Adds DefaultDisplayFormUrl to the properties loaded with the list, so that
            // GetItemLink can read it on the list loaded in ExecuteListActionAsync.
            this.LoadListProps = this.LoadListProps.Concat(new System.Linq.Expressions.Expression<Func<List, object>>[] { l => l.DefaultDisplayFormUrl }).ToArray();
        }

        protected override async Task ExecuteListActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            List list = await this.ListActionDataManager.LoadListAsync(this.ActionData.ListUrl, this.ActionData.ListUrlType, this.LoadListProps, false);
            if (list != null)
            {
                await this.ExecuteSpecificListActionAsync(list, item, evaluationResults);
            }
        }

        protected virtual Task ExecuteSpecificListActionAsync(List list, ListItem item, List<ExpressionEvaluationResult> evaluationResults) => 
            Task.CompletedTask;

        /// <summary>
        /// UPDATEINCREASEVERSION passes incrementVersion true; UPDATEOVERWRITEVERSION and any
        /// unlisted value pass false; SYSTEMUPDATE takes the two-argument overload, which calls
        /// SystemUpdate instead of ValidateUpdateListItem.
        /// </summary>
        protected void SetFieldValues(ListItem listItem, Dictionary<string, string> values, UpdateBehavior updateBehavior = UpdateBehavior.UPDATEOVERWRITEVERSION)
        {
            switch (updateBehavior)
            {
                case UpdateBehavior.UPDATEINCREASEVERSION:
                    this.SetFieldValues(listItem, values, true);
                    break;

                case UpdateBehavior.UPDATEOVERWRITEVERSION:
                    this.SetFieldValues(listItem, values, false);
                    break;

                case UpdateBehavior.SYSTEMUPDATE:
                    this.SetFieldValues(listItem, values);
                    break;

                default:
                    this.SetFieldValues(listItem, values, false);
                    break;
            }
        }

        protected string GetItemLink(List list, int itemId) => 
            this.GetItemLink(list, $"&ID={itemId}");

        protected string GetItemLink(List list, string strItemId)
        {
            // Appends "&DisplayMode=Edit" when the form URL already has "?Page=DispForm", and
            // "?Page=DispForm" otherwise, including when the URL is empty. For example,
            // "/s/P.aspx?Page=DispForm" and itemId 5 give
            // "/s/P.aspx?Page=DispForm&DisplayMode=Edit&Source=&ID=5" under the web's host.
            string str = !string.IsNullOrEmpty(list.DefaultDisplayFormUrl) && (-1 != list.DefaultDisplayFormUrl.IndexOf("?Page=DispForm")) ? "&DisplayMode=Edit" : "?Page=DispForm";
            return UrlUtility.CombineUrl(UrlUtility.GetHostUrl(this.ExecutionContext.WebUrl), list.DefaultDisplayFormUrl + str + "&Source=" + strItemId);
        }

        /// <summary>
        /// A null or empty dictionary queues no change and no SystemUpdate; a null value is written
        /// as an empty string.
        /// </summary>
        private void SetFieldValues(ListItem listItem, Dictionary<string, string> values)
        {
            if ((values != null) && (values.Count > 0))
            {
                foreach (KeyValuePair<string, string> pair in values)
                {
                    listItem.ParseAndSetFieldValue(pair.Key, (pair.Value == null) ? string.Empty : pair.Value);
                }
                listItem.SystemUpdate();
            }
        }

        /// <summary>
        /// Collects each pair as a form update value, with null becoming an empty string, and
        /// passes !incrementVersion as ValidateUpdateListItem's second argument with an empty
        /// check-in comment; a null or empty dictionary sends nothing.
        /// </summary>
        private void SetFieldValues(ListItem listItem, Dictionary<string, string> values, bool incrementVersion)
        {
            if ((values != null) && (values.Count > 0))
            {
                List<ListItemFormUpdateValue> itemUpdateValues = new List<ListItemFormUpdateValue>();
                foreach (KeyValuePair<string, string> pair in values)
                {
                    itemUpdateValues.Add(new ListItemFormUpdateValue { 
                        FieldName = pair.Key,
                        FieldValue = (pair.Value == null) ? string.Empty : pair.Value
                    });
                }
                listItem.ValidateUpdateListItem(itemUpdateValues, !incrementVersion, string.Empty);
            }
        }

        /// <summary>
        /// For FieldsData, the property value is cast to JObject, so any other type throws here.
        /// Each field value's string form goes through PrepareValueAsString, and the returned list
        /// keeps the object's key order, matching the names in fieldActionProps. For example,
        /// {"Title":"a","Status":"b"} adds "FieldsData.Title" and "FieldsData.Status".
        /// </summary>
        protected override List<string> ProcessEvaluationActionDataProperties(BaseActionData actionData, PropertyInfo prop, JsonPropertyAttribute propAttr)
        {
            if (propAttr.PropertyName != "FieldsData")
            {
                return base.ProcessEvaluationActionDataProperties(actionData, prop, propAttr);
            }
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, JToken> token in (JObject) prop.GetValue(actionData))
            {
                this.fieldActionProps.Add(propAttr.PropertyName + "." + token.Key);
                string item = this.PrepareValueAsString(token.Value.ToString());
                list.Add(item);
            }
            this.dataActionProps.AddRange(this.fieldActionProps);
            return list;
        }

        protected zenririx.SPApps.Common.ServerActions.Actions.ListCommon.ListActionData ActionData
        {
            get => 
                this.actionData;
            set => 
                this.actionData = value;
        }

        protected FieldsManager FieldsManager
        {
            get => 
                this.fieldsManager;
            set => 
                this.fieldsManager = value;
        }
    }
}
