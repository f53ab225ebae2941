/*
 * Deletes a calculation through any configuration manager, building the delete message before
 * deleting the entity.
 */
#region Namespaces

using zenririx.Common.Queue.QueueMessage;

#endregion

namespace zenririx.SPNotifications.API.Configuration
{
  internal class NotificationsGlobalManager
  {
    public static QueueMessage DeleteCalculation(IConfigurationManager manager)
    {
      QueueMessage result = null;
      // Returns null when there is no manager or no configuration.
      if (manager != null && manager.HasConfiguration())
      {
        result = manager.GetDeleteMessage(SPNotifications.Common.DeleteMethodType.Delete);
        manager.DeleteEntity();
      }
      return result;
    }
  }
}
