/*
 * Holds the JSON-deserialized settings for an HTTP request step: target URL, request type, body,
 * headers and a digest flag. GetExecutor turns this data into an HTTPRequestAction that runs with
 * the given runner data. GetExpressionModels adds the URL, body and each header value to the base
 * list so they are evaluated before the request is built.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.HTTPRequest
{
    public class HTTPRequestActionData : BaseActionData
    {
        private string _url;
        private string _requestType;
        private string _data;
        /// <summary>
        /// Each header's Value is an expression evaluated at run time.
        /// </summary>
        private List<HeaderModel> _headers;
        private bool _appendRequestDigestHeader;

        [JsonProperty("Url")]
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        [JsonProperty("RequestType")]
        public string RequestType
        {
            get
            {
                return _requestType;
            }
            set
            {
                _requestType = value;
            }
        }

        [JsonProperty("Data")]
        public string Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        [JsonProperty("Headers")]
        public List<HeaderModel> Headers
        {
            get
            {
                return _headers;
            }
            set
            {
                _headers = value;
            }
        }

        [JsonProperty("AppendRequestDigestHeader")]
        public bool AppendRequestDigestHeader
        {
            get
            {
                return _appendRequestDigestHeader;
            }
            set
            {
                _appendRequestDigestHeader = value;
            }
        }

        public HTTPRequestActionData() : base()
        {
        }

        /// <summary>
        /// Links the data to its executor; the action keeps this instance as its data.
        /// </summary>
        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new HTTPRequestAction(this, runnerData);
        }

        /// <summary>
        /// Base expressions come first, then Url, Data and header values in list order; Headers
        /// must be set, even to an empty list, because iterating over null throws.
        /// </summary>
        public override List<ExpressionModel> GetExpressionModels()
        {
            List<ExpressionModel> expressions = base.GetExpressionModels();
            expressions.Add(new ExpressionModel(Url));
            expressions.Add(new ExpressionModel(Data));
            foreach (HeaderModel item in Headers)
            {
                expressions.Add(new ExpressionModel(item.Value));
            }

            return expressions;
        }
    }
}
