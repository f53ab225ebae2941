/*
 * Holds the settings of one execution: tenant and solution ids, the web URL, two client contexts
 * and the external and HTTP-trigger data providers. It is a plain property bag with no validation
 * or derived values. A new instance has empty Guids and null references until the caller sets
 * them, and each property returns whatever was last assigned.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions.HttpTrigger;
using System;

namespace zenririx.SPApps.Common.ServerActions
{
    public partial class ExecutionContext
    {
        private Guid tenantId;
        private string webUrl;
        private Guid solutionId;
        private ClientContext clientContext;
        private ClientContext appPrincipalContext;
        private IActionExecutionExternalDataProvider externalDataProvider;
        private IHttpTriggerExecutionDataProvider httpTriggerDataProvider;

        public ExecutionContext()
        {
        }

        public Guid TenantId
        {
            get
            {
                return tenantId;
            }

            set
            {
                tenantId = value;
            }
        }

        public string WebUrl
        {
            get
            {
                return webUrl;
            }

            set
            {
                webUrl = value;
            }
        }

        public Guid SolutionId
        {
            get
            {
                return solutionId;
            }

            set
            {
                solutionId = value;
            }
        }

        public ClientContext ClientContext
        {
            get
            {
                return clientContext;
            }

            set
            {
                clientContext = value;
            }
        }
        /// <summary>
        /// A second ClientContext stored independently of ClientContext, so setting one never
        /// changes the other. The property name is kept as spelled.
        /// </summary>
        public ClientContext AppPrincialContext
        {
            get
            {
                return appPrincipalContext;
            }

            set
            {
                appPrincipalContext = value;
            }
        }
        public IActionExecutionExternalDataProvider ExternalDataProvider
        {
            get
            {
                return externalDataProvider;
            }

            set
            {
                externalDataProvider = value;
            }
        }

        /// <summary>
        /// Stays null unless set, so code reading it has to handle executions that were not started
        /// by an HTTP trigger.
        /// </summary>
        public IHttpTriggerExecutionDataProvider HttpTriggerDataProvider
        {
            get
            {
                return httpTriggerDataProvider;
            }

            set
            {
                httpTriggerDataProvider = value;
            }
        }
    }
}
