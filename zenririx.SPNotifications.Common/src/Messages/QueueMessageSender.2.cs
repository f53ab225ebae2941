/*
 * Sends QueueMessage objects to an MSMQ queue. A name that starts with % is trimmed of % and
 * looked up in AppSettings; for example, the default "%SPNotifications.WebHookQueue%" reads key
 * SPNotifications.WebHookQueue. Other names are used as given.
 */
using zenririx.Common.Queue.Managers;
using zenririx.Common.Queue.Managers.MSMQ;
using zenririx.Common.Queue.QueueMessage;
using System;
using System.Configuration;
using System.Web.Configuration;

namespace zenririx.SPNotifications.Common.Messages
{
    public class QueueMessageSender
    {
        public QueueMessageSender():this("%SPNotifications.WebHookQueue%")
        {

        }
        private string _queueName = string.Empty;
        public QueueMessageSender(string queueName)
        {
            // A missing AppSettings key gives a null queue name.
            _queueName = queueName.StartsWith("%")? ConfigurationManager.AppSettings[queueName.Trim('%')] : queueName;
        }

        public void AddToQueue(QueueMessage message)
        {
            GetQueueManager(_queueName).AddToQueue(message);
        }
        private IQueueManager GetQueueManager(string s)
        {
            // A new manager is built on every AddToQueue call, always for the stored name.
            return new MsmqQueueManager(_queueName);
        }

    }
}
