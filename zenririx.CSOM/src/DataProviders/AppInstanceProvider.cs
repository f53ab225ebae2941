/*
 * Gives each provider its own empty dictionary of app instances keyed by Guid, alongside the base
 * context and web.
 */
using Microsoft.SharePoint.Client;

using System;
using System.Collections.Generic;

namespace zenririx.CSOM.DataProviders
{
    public class AppInstanceProvider : BaseDataProvider
    {
        private readonly Dictionary<Guid, AppInstance> _appInstances;

        public AppInstanceProvider(ClientContext context) : base(context)
        {
            this._appInstances = new Dictionary<Guid, AppInstance>();
        }
    }
}
