/*
 * Adds domains to a site collection's secure domains. It reads the evaluated site collection URL
 * and domain list, fills the private _secureDomains model, then calls AddSecureDomainsAsync, which
 * takes no arguments. The URL is made absolute against the current web's host and checked by
 * ValidateSiteCollection before the domains are parsed, so a bad site fails first. Any error from
 * AddSecureDomainsAsync is rethrown with a prefixed message, and the original is kept as the inner
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using zenririx.PartnerPortal.Shared.ServerUtilities;
using zenririx.SPApps.Common.Components.ServerComponents;
using zenririx.SPApps.Common.ServerActions.ActionResult;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerActions.Validators;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerExpressions;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.AddSecureDomains
{
    public partial class AddSecureDomainsAction : BaseAction
    {
        public AddSecureDomainsAction(AddSecureDomainsActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
            ActionData = actionData;
        }

        protected AddSecureDomainsActionData ActionData { get; set; }

        /// <summary>
        /// Set anew on each ExecuteActionAsync call and filled fully before AddSecureDomainsAsync
        /// runs.
        /// </summary>
        private SecureDomainsModel _secureDomains;

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            var evaluationResultModel = GetEvaluationResultModel(evaluationResults);

            // Get parameter input
            var siteUrl = evaluationResultModel[AddSecureDomainsActionData.SITE_URL_PARAMETER_KEY].EvaluationResult?.ToString().Trim('/');
            // The stored URL has had its leading and trailing slashes trimmed, so "/sites/site1/"
            // becomes "sites/site1".
            _secureDomains = new SecureDomainsModel { SiteUrl = siteUrl };

            // In case site url is relative (~sites/site1, ...)
            if (!_secureDomains.SiteUrl.StartsWith("http"))
            {
                // Any value that does not start with "http" (a check that "https" also passes) is
                // treated as relative and joined to the host part of ExecutionContext.WebUrl.
                var hostUrl = UrlUtility.GetHostUrl(ExecutionContext.WebUrl);
                _secureDomains.SiteUrl = UrlUtility.CombineUrl(hostUrl, _secureDomains.SiteUrl);
            }
            // Validate site
            ValidateSiteCollection(_secureDomains.SiteUrl);

            // An invalid domain list stops the action here, before AddSecureDomainsAsync is
            // called.
            var domainValidationResult = ParseValues(evaluationResultModel[AddSecureDomainsActionData.DOMAINS_PARAMETER_KEY].EvaluationResult);
            if (!domainValidationResult.IsValid)
            {
                throw new Exception("The argument \"Domains\" is not valid: " + domainValidationResult.ErrorMessage);
            }
            _secureDomains.Domains = domainValidationResult.Values.ToArray();

            try
            {
                await AddSecureDomainsAsync();
            }
            catch (Exception e)
            {
                throw new Exception("Cannot add secure domains.\n" + e.Message, e);
            }
        }

        /// <summary>
        /// The site collection and the domains the action works on.
        /// </summary>
        private class SecureDomainsModel
        {
            public string SiteUrl { get; set; }

            public string[] Domains { get; set; }
        }
    }
}
