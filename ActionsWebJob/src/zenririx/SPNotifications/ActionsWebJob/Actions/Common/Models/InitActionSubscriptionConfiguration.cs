/*
 * Links a list URL and its change log to an action type.
 */
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models
{
    public class InitActionSubscriptionConfiguration
    {
        public string ListUrl { get; set; }

        public ChangeLog ChangeLog { get; set; }

        public ActionType ActionType { get; set; }
    }
}
