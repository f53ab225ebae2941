/*
 * Holds the settings for a list-item action beyond the list data: a content type ID and a
 * FieldsData object of field values. Both are added to the inherited expression models so they can
 * be evaluated, and ListItemAction later reads FieldsData as a JSON object.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.ListItemCommon
{
    using zenririx.SPApps.Common.ServerActions.Actions;
    using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
    using zenririx.SPApps.Common.ServerActions.ActionsRunner;
    using zenririx.SPApps.Common.ServerExpressions;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class ListItemActionData : ListActionData
    {
        private string contentTypeId;
        private object fieldsData;

        public ListItemActionData()
        {
        }

        /// <summary>
        /// FieldsData.ToString() throws if FieldsData is null, so it must be set before expressions
        /// are collected.
        /// </summary>
        public override System.Collections.Generic.List<ExpressionModel> GetExpressionModels()
        {
            System.Collections.Generic.List<ExpressionModel> expressionModels = base.GetExpressionModels();
            expressionModels.Add(new ExpressionModel(this.ContentTypeId));
            expressionModels.Add(new ExpressionModel(this.FieldsData.ToString()));
            return expressionModels;
        }

        [JsonProperty("ContentTypeId")]
        public string ContentTypeId
        {
            get => 
                this.contentTypeId;
            set => 
                this.contentTypeId = value;
        }

        /// <summary>
        /// Typed as object, so Json.NET deserializes a JSON object here as a JObject, which
        /// ListItemAction casts it to.
        /// </summary>
        [JsonProperty("FieldsData")]
        public object FieldsData
        {
            get => 
                this.fieldsData;
            set => 
                this.fieldsData = value;
        }
    }
}
