/*
 * Holds the JSON-mapped settings for an upload action: a list item id, a client id and secret, a
 * bucket name, a bucket-creation flag and a retention policy. GetExecutor pairs these settings
 * with the runner data in a new action object, and GetExpressionModels reports which settings are
 * expressions.
 */
using zenririx.SPApps.Common.ServerActions.Actions.ListCommon;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk
{
    public class UploadFileToAutodeskActionData : ListActionData
    {
        private string _ListItemId;

        /// <summary>
        /// The explicit JSON names keep the serialized keys fixed even if a property is renamed in
        /// code.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ListItemId")]
        public string ListItemId
        {
            get
            {
                return this._ListItemId;
            }
            set
            {
                this._ListItemId = value;
            }
        }

        private string _ClientId;

        [Newtonsoft.Json.JsonProperty("ClientId")]
        public string ClientId
        {
            get
            {
                return this._ClientId;
            }
            set
            {
                this._ClientId = value;
            }
        }

        private string _ClientSecret;

        [Newtonsoft.Json.JsonProperty("ClientSecret")]
        public string ClientSecret
        {
            get
            {
                return this._ClientSecret;
            }
            set
            {
                this._ClientSecret = value;
            }
        }

        private string _Bucket;

        [Newtonsoft.Json.JsonProperty("Bucket")]
        public string Bucket
        {
            get
            {
                return this._Bucket;
            }
            set
            {
                this._Bucket = value;
            }
        }

        /// <summary>
        /// This is the only setting kept as a bool, and it is the only one not reported by
        /// GetExpressionModels, so it stays a literal value.
        /// </summary>
        private bool _CreateBucket;

        [Newtonsoft.Json.JsonProperty("CreateBucket")]
        public bool CreateBucket
        {
            get
            {
                return this._CreateBucket;
            }
            set
            {
                this._CreateBucket = value;
            }
        }

        private string _RetentionPolicy;

        [Newtonsoft.Json.JsonProperty("RetentionPolicy")]
        public string RetentionPolicy
        {
            get
            {
                return this._RetentionPolicy;
            }
            set
            {
                this._RetentionPolicy = value;
            }
        }

        /// <summary>
        /// The public parameterless constructor lets Newtonsoft.Json create the object before it
        /// fills the properties.
        /// </summary>
        public UploadFileToAutodeskActionData() { }

        /// <summary>
        /// Each call builds a new executor that receives this data object together with the current
        /// runner data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new UploadFileToAutodeskAction(this, runnerData);
        }
        public override List<ExpressionModel> GetExpressionModels()
        {
            // Starts from the base list-action expressions so the inherited settings are reported
            // before this class's settings.
            var expressions = base.GetExpressionModels();
            // Adds the five string settings in a fixed order (client id, client secret, bucket,
            // list item id, retention policy), and they are wrapped even when null or empty.
            expressions.Add(new ExpressionModel(this.ClientId));
            expressions.Add(new ExpressionModel(this.ClientSecret));
            expressions.Add(new ExpressionModel(this.Bucket));
            expressions.Add(new ExpressionModel(this.ListItemId));
            expressions.Add(new ExpressionModel(this.RetentionPolicy));
            return expressions;
        }
    }
}
