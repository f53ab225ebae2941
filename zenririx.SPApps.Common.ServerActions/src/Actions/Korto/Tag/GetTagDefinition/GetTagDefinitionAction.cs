/*
 * Fetches one tag definition from the Korto tag API and publishes it as the action's output.
 * ExecuteKortoActionAsync first builds an EvaluationContext from the evaluated expressions, which
 * must supply an API key and a tag name. It then builds the request URI from the tenant URL plus a
 * tag-name query and an optional tag-id query. It sends a GET through a KortoHttpClient created
 * with that key and maps the returned TagDTO into a TagOutput. A failure during the request is
 * rethrown wrapped in a new exception that keeps the original as its inner exception.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Tag.GetTagDefinition
{
    using Common.Httpclient;
    using zenririx.SPApps.Common.ServerExpressions;
    using Common.Utilities;
    using Models;
    using Outputs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>
    /// class for 'GetTagDefinition' action class
    /// </summary>
    public class GetTagDefinitionAction : KortoActionBase
    {
        /// <summary>
        /// This is the same object handed to the base constructor, kept with its concrete type so
        /// GetRequestUrl can read KortoTenantUrl.
        /// </summary>
        private GetTagDefinitionActionData tagActionData;
        #region constructors


        /// <summary>
        /// Constructor.
        /// </summary>
        public GetTagDefinitionAction(GetTagDefinitionActionData actionData,
                ActionsRunner.ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            SetTagActionData(actionData);
        }

        private GetTagDefinitionActionData GetTagActionData()
        {
            return tagActionData;
        }

        private void SetTagActionData(GetTagDefinitionActionData actionData)
        {
            tagActionData = actionData;
        }
        #endregion

        #region IAction interface

        /// <summary>
        /// main action execution routine
        /// </summary>
        /// <param name="evaluationResults">item expression evaluation results list</param>
        protected override async Task ExecuteKortoActionAsync(List<ExpressionEvaluationResult> evaluationResults)
        {
            // get evaluation results
            var ctx = GetEvaluationContext(evaluationResults);

            // define request url
            var url = GetRequestUrl(ctx);

            TagDTO result = null;
            //create api http client
            using (var client = new KortoHttpClient(ctx.GetApiKey()))
            {
                try
                {
                    //send get request and get result
                    result = await GetTagAsync(client, url);
                }
                catch (Exception ex)
                {
                    // This catch wraps every failure from GetTagAsync, including bad-status and
                    // null-body errors, so callers see one exception with the cause as
                    // InnerException.
                    throw new Exception(e.pq(-202531675), ex);
                }
            }

            //setup output
            var output = new TagOutput();
            // result is non-null here, because GetTagAsync either returns a tag or throws, and a
            // throw never reaches this line.
            output.SetupFromDTO(result);
            this.SetOutput(output);
        }

        /// <summary>
        /// Holds the evaluated values for one run; only GetEvaluationContext fills and validates
        /// it.
        /// </summary>
        private sealed class EvaluationContext
        {
            private string apiKey;
            private string tagName;
            private string tagId;

            public string GetApiKey()
            {
                return apiKey;
            }

            public void SetApiKey(string value)
            {
                apiKey = value;
            }

            public string GetTagName()
            {
                return tagName;
            }

            public void SetTagName(string value)
            {
                tagName = value;
            }

            public string GetTagId()
            {
                return tagId;
            }

            public void SetTagId(string value)
            {
                tagId = value;
            }
        }
        #endregion

        private async Task<TagDTO> GetTagAsync(HttpClient client, Uri url)
        {
            //send request
            TagDTO tag;
            var response = await client.GetAsync(url);

            //check result
            await this.ThrowErrorOnBadResponseAsync(response);

            //read result as object
            var content = await response.Content.ReadAsAsync<GetTagDefinitionDTO>();
            // A null body is treated as an error, which is a different case from a valid reply
            // that holds zero items.
            if (content == null)
            {
                throw new Exception(e.pq(-202534159));
            }

            tag = null;
            // Finding no matching tag is not an error: an empty TagDTO is returned, so the output
            // is built from default values. When there are several items, the last one in data is
            // used.
            if (content.totalItems == 0)
            {
                tag = new TagDTO();
            }
            else
            {
                tag = content.data.Last();
            }

            return tag;
        }

        private Uri GetRequestUrl(EvaluationContext context)
        {
            //get base url
            var builder = new UriBuilder(KortoSettings.GetTagAPI(this.GetTagActionData().KortoTenantUrl));

            //define action query params
            var queryParams = new Dictionary<string, string>()
            {
                { e.pq(-202531455), context.GetTagName() }
            };

            // The tag id is optional. When it is null or empty the query holds only the tag-name
            // pair; otherwise it holds both pairs, each key and value escaped before joining.
            if(string.IsNullOrEmpty(context.GetTagId()) == false)
            {
                queryParams[e.pq(-202531710)] = context.GetTagId();
            }

            //setup query params
            builder.Query = string.Join(e.pq(-202527043), queryParams.Select
                    (k => string.Format(e.pq(-202531183), UriEscape.Escape(k.Key), UriEscape.Escape(k.Value))));

            return builder.Uri;
        }

        private EvaluationContext GetEvaluationContext(List<ExpressionEvaluationResult> evaluationResults)
        {
            var results = GetEvaluationResultModel(evaluationResults);

            var context = new EvaluationContext();

            //get api key
            context.SetApiKey(results[e.pq(-202523202)].EvaluationResult?.ToString());
            // The ?. operator turns a null evaluation result into a null string, so a missing or
            // empty key fails here rather than later in the HTTP client.
            if (string.IsNullOrEmpty(context.GetApiKey()))
            {
                throw new Exception(e.pq(-202534286));
            }

            //get tag name
            context.SetTagName(results[e.pq(-202531740)].EvaluationResult?.ToString());
            if (string.IsNullOrEmpty(context.GetTagName()))
            {
                throw new Exception(e.pq(-202531722));
            }

            //get tag id
            context.SetTagId(results[e.pq(-202531690)].EvaluationResult?.ToString());

            // Unlike the key and the name, the tag id is not validated; an empty id simply drops
            // the id parameter in GetRequestUrl.
            return context;
        }
    }
}
