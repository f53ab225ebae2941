/*
 * Base for handlers that load an item by string id and save it back; MarkNotified stamps the
 * item's notification date.
 */
using System;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

internal abstract class NotificationHandler<T>
{
    public abstract T Retrieve(UnitOfWork unitOfWork, string id);

    protected abstract void Save(UnitOfWork unitOfWork, T item);

    public void MarkNotified(UnitOfWork unitOfWork, string id)
    {
        T item = Retrieve(unitOfWork, id);
        // Items that do not implement IUserNotification, including a null result, are left
        // untouched and nothing is saved.
        IUserNotification notification = item as IUserNotification;
        if (notification != null)
        {
            // Local time, not UTC.
            notification.LastNotifyDate = DateTime.Now;
            Save(unitOfWork, item);
            unitOfWork.Save();
        }
    }
}
