/*
 * Packs the identifying fields of an action entity into a TelemetryInfo property bag for
 * Application Insights logging, so every log entry about an action carries the same set of
 * properties.
 */
using System;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Attributes;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Finders;
using zenririx.SPNotifications.DataAccess.Repositories;

namespace zenririx.SPNotifications.Common.Actions
{
    /// <summary>
    /// Logs action related messages
    /// </summary>
    public class ActionLogger
    {
        /// <summary>
        /// Gets  the action log information.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="actionName">Name of the action.</param>
        /// <returns></returns>
        public static TelemetryInfo GetLogInfo(DataAccess.Entities.Action action, string actionName)
        {
            // Starts from an empty TelemetryInfo and fills only its Properties dictionary; action
            // must not be null, because each of the following lines dereferences it.
            var message = new TelemetryInfo();
            // Indexer assignment overwrites rather than adds, so a repeated key would keep only
            // the last value written.
            message.Properties[TelemetryConstants.ActionName] = actionName;
            message.Properties[TelemetryConstants.ActionId] = action.Id.ToString();
            // Enum-typed fields are stored by their ToString text, so telemetry shows the member
            // name rather than its number.
            message.Properties[TelemetryConstants.ActionType] = action.ActionType.ToString();
            message.Properties[TelemetryConstants.ActionTenant] = action.TenantId.ToString();
            message.Properties[TelemetryConstants.ActionStatus] = action.Status.ToString();

            return message;
        }
    }
}
