/*
 * Exposes a nullable LastNotifyDate, implemented here by TriggeredAction.
 */
using System;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public interface IUserNotification
    {
        DateTime? LastNotifyDate { get; set; }
    }
}
