/*
 * Holds the list target settings shared by list actions, bound from JSON under the property names
 * ListUrl, ListUrlType and ListName. It adds those three values to the expression models, which
 * derived settings classes then extend.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.ListCommon
{
    using zenririx.SPApps.Common.ServerExpressions;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Setting object class for list action class
    /// </summary>
    public class ListActionData : BaseActionData
    {
        private string listUrl;
        private string listUrlType;
        private string listName;
        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ListActionData()
            : base()
        {

        }
        #endregion

        /// <summary>
        /// List url
        /// </summary>
        [JsonProperty("ListUrl")]
        public string ListUrl
        {
            get
            {
                return this.listUrl;
            }
            set
            {
                this.listUrl = value;
            }
        }

        /// <summary>
        /// List url type => web url or url
        /// </summary>
        [JsonProperty("ListUrlType")]
        public string ListUrlType
        {
            get
            {
                return this.listUrlType;
            }
            set
            {
                this.listUrlType = value;
            }
        }

        /// <summary>
        /// List name
        /// </summary>
        [JsonProperty("ListName")]
        public string ListName
        {
            get
            {
                return this.listName;
            }
            set
            {
                this.listName = value;
            }
        }

        /// <summary>
        /// The base is called first so its models stay ahead. Derived classes such as
        /// GetTagDefinitionActionData call this method in turn and append after it, which gives
        /// base, then list, then action-specific models.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            var models = base.GetExpressionModels();
            // No value is checked before it is wrapped; three models are appended in this fixed
            // order.
            models.Add(new ExpressionModel(this.ListUrl));
            models.Add(new ExpressionModel(this.ListUrlType));
            models.Add(new ExpressionModel(this.ListName));

            return models;
        }
    }
}
