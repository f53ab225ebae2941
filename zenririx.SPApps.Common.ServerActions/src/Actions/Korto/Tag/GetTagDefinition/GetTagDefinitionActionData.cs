/*
 * Carries the JSON-bound settings of the get-tag-definition action and produces both its executor
 * and the list of expressions to evaluate. GetExecutor binds a new GetTagDefinitionAction to this
 * object. GetExpressionModels appends the API key, tag name and tag id to the list-level models
 * from ListActionData. KortoTenantUrl is not added as a model and is read as given when the
 * request URL is built.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.GetTagDefinition
{
    using Actions;
    using zenririx.SPApps.Common.ServerExpressions;
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using ActionsRunner;

    /// <summary>
    /// Setting object class for getting tag definition action class
    /// </summary>
    public class GetTagDefinitionActionData : ListCommon.ListActionData,
                IKortoActionData
    {
        private string kortoTenantUrl;
        private string apiKey;
        private string tagName;
        private string tagId;
        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public GetTagDefinitionActionData()
            : base()
        {

        }
        #endregion

        #region IKortoActionData interface

        /// <summary>
        /// Korto tenant adress
        /// </summary>
        [JsonProperty("KortoTenantUrl")]
        public string KortoTenantUrl
        {
            get
            {
                return this.kortoTenantUrl;
            }
            set
            {
                this.kortoTenantUrl = value;
            }
        }

        /// <summary>
        /// Korto api key
        /// </summary>
        [JsonProperty("ApiKey")]
        public string ApiKey
        {
            get
            {
                return this.apiKey;
            }
            set
            {
                this.apiKey = value;
            }
        }

        /// <summary>
        /// Korto tag name
        /// </summary>
        [JsonProperty("TagName")]
        public string TagName
        {
            get
            {
                return this.tagName;
            }
            set
            {
                this.tagName = value;
            }
        }

        /// <summary>
        /// Korto tag id
        /// </summary>
        [JsonProperty("TagId")]
        public string TagId
        {
            get
            {
                return this.tagId;
            }
            set
            {
                this.tagId = value;
            }
        }
        #endregion

        /// <summary>
        /// Each call creates a fresh action bound to this same data object and to the given runner
        /// data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new GetTagDefinitionAction(this, runnerData);
        }

        /// <summary>
        /// Models come in a fixed order: the inherited ones first, including ListUrl, ListUrlType
        /// and ListName, then ApiKey, TagName and TagId.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var models = base.GetExpressionModels();
            // Values are wrapped here without checks; the action itself rejects an empty key or
            // name after evaluation, while an empty id is allowed.
            models.Add(new ExpressionModel(this.ApiKey));
            models.Add(new ExpressionModel(this.TagName));
            models.Add(new ExpressionModel(this.TagId));

            return models;
        }
    }
}
