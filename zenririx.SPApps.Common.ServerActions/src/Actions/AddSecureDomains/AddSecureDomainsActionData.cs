/*
 * Carries the JSON settings of the secure domains action: a Domains string and a
 * SiteCollectionUrl, both handed out as expressions. GetExecutor binds this instance to a new
 * AddSecureDomainsAction, which reads the evaluated values back under the two key constants.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddSecureDomains
{
    public class AddSecureDomainsActionData : BaseActionData
    {
        private string _domains;

        // The keys under which the action reads its evaluated settings: their JSON names.
        public const string DOMAINS_PARAMETER_KEY = "Domains";
        /// <summary>
        /// The site key is SiteCollectionUrl, not SiteUrl as in the group members action, matching
        /// this property's JSON name.
        /// </summary>
        public const string SITE_URL_PARAMETER_KEY = "SiteCollectionUrl";

        [JsonProperty("Domains")]
        public string Domains
        {
            get => _domains;
            set => _domains = value;
        }

        private string _siteCollectionUrl;

        [JsonProperty("SiteCollectionUrl")]
        public string SiteCollectionUrl {
            get => _siteCollectionUrl;
            set => _siteCollectionUrl = value;
        }

        public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData)
        {
            return new AddSecureDomainsAction(this, runnerData);
        }

        public override List<ExpressionModel> GetExpressionModels()
        {
            var expressions = base.GetExpressionModels();

            expressions.Add(new ExpressionModel(Domains));
            expressions.Add(new ExpressionModel(SiteCollectionUrl));
            return expressions;
        }
    }
}
