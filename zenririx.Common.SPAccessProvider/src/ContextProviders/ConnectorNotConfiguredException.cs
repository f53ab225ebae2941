/*
 * Exception raised when a SharePoint connector lacks a required setting. It keeps the connector
 * name and the three setting keys as read-only properties. The message is built from those values
 * by a static helper, because it has to be ready for the base constructor before the property
 * assignments run.
 */
using System;

namespace zenririx.Common.SPAccessProvider.ContextProviders
{
    public class ConnectorNotConfiguredException : Exception
    {
        public ConnectorNotConfiguredException(string connectorName, string clientIdSettingKey, string thumbprintSettingKey, string missingSettingKey) : base(BuildMessage(connectorName, clientIdSettingKey, thumbprintSettingKey, missingSettingKey))
        {
            ConnectorName = connectorName;
            ClientIdSettingKey = clientIdSettingKey;
            ThumbprintSettingKey = thumbprintSettingKey;
            MissingSettingKey = missingSettingKey;
        }

        public string ConnectorName { get; }

        public string ClientIdSettingKey { get; }

        public string ThumbprintSettingKey { get; }

        public string MissingSettingKey { get; }

        private static string BuildMessage(string connectorName, string clientIdSettingKey, string thumbprintSettingKey, string missingSettingKey)
        {
            // A null, empty or whitespace name gives the bare label; a name such as Main gives
            // "Sharepoint connector 'Main'".
            string connectorLabel = string.IsNullOrWhiteSpace(connectorName) ? "Sharepoint connector" : "Sharepoint connector '" + connectorName + "'";
            return connectorLabel +
            " is missing " + missingSettingKey + ". Configure at least one connector with " +
            clientIdSettingKey + " and " + thumbprintSettingKey + " before resolving legacy app-only SharePoint context." +
            " To use any other authentication flow, use the Create*Context overloads to provide custom SharePointContextProvider";
        }
    }
}
