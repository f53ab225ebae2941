/*
 * Holds the settings for one action execution: tenant, web URL and solution ids, two client
 * contexts, and providers for external and HTTP trigger data. Every property can be set, and none
 * is checked.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.HttpTrigger;
using System;

namespace zenririx.SPApps.Common.ServerActions
{
    public class ExecutionContext
    {
        public ExecutionContext() { }

        public Guid TenantId { get; set; }

        public string WebUrl { get; set; }

        public Guid SolutionId { get; set; }

        public ClientContext ClientContext { get; set; }

        public ClientContext AppPrincialContext { get; set; }

        public IActionExecutionExternalDataProvider ExternalDataProvider { get; set; }

        public IHttpTriggerExecutionDataProvider HttpTriggerDataProvider { get; set; }
    }
}
