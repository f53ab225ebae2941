/*
 * Entry point for one web job pass. It reads the pool size, the priority interval and the
 * per-tenant job limit from configuration, fetches actions with those limits and hands them to the
 * action group processor. All of this happens inside one unit of work that is disposed at the end.
 * Any exception is written to the output and sent to telemetry, then swallowed, so the run still
 * ends normally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;

namespace zenririx.SPNotifications.ActionsWebJob
{
    public class Functions
    {
        /// <summary>
        /// Metod run on webjob.
        /// </summary>
        /// <param name="writer">Object for output.</param>
        public static void Run(TextWriter writer)
        {
            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    int currentActionsPoolCount = AppConfig.JobsPoolLenght;
                    int priorityTimeIntervalInMinutes = AppConfig.PriorityTimeIntervalInMinutes;
                    int jobsPerTenant = AppConfig.JobsPerTenant;
                    var actions = unitOfWork.ActionsRepository.Get(currentActionsPoolCount, priorityTimeIntervalInMinutes, jobsPerTenant);
                    var actionsProcessor = new ActionGroupProcessor(writer);
                    actionsProcessor.ProcessActionGroups(actions);
                }
            }
            catch (Exception ex)
            {
                writer.Write("Exception: {0}", ex.Message);
                // The Trace property records the local time of the failure, formatted with the
                // invariant culture.
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                {
                    { "Trace", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture) }
                });
            }
        }
    }
}
