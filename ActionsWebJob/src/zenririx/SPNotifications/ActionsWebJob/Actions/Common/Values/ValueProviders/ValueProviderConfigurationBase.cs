/*
 * Common value-provider settings: list URL and id, change token, web URL and tenant id. All are
 * plain get/set properties with no validation. Strings start null and Guids start empty until a
 * caller assigns them.
 */
using System;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders
{
    public class ValueProviderConfigurationBase
    {
        private string _listUrl;
        private Guid _listId;
        private string _changeToken;
        private string _webUrl;
        private Guid _tenantId;

        public ValueProviderConfigurationBase()
        {
        }

        public string ListUrl
        {
            get => _listUrl;
            set => _listUrl = value;
        }

        public Guid ListId
        {
            get => _listId;
            set => _listId = value;
        }

        public string ChangeToken
        {
            get => _changeToken;
            set => _changeToken = value;
        }

        public string WebUrl
        {
            get => _webUrl;
            set => _webUrl = value;
        }

        public Guid TenantId
        {
            get => _tenantId;
            set => _tenantId = value;
        }
    }
}
