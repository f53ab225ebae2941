/*
 * Holds the logger, last executed time, change log and action an action run works from, with
 * subclasses supplying GetConfiguration.
 */
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    public abstract class BaseActionConfiguration
    {
        public ILogger Logger { get; set; }

        public long LastExecutedTime { get; set; }

        public ChangeLog ChangeLog { get; set; }

        public Action Action { get; set; }

        public abstract IRetrievableConfiguration GetConfiguration();
    }
}
