/*
 * Processes scheduled-action queue messages. Init builds the Quartz scheduler from appSettings
 * once at startup. ProcessQueueMessage then turns each message body into a QueueMessage and hands
 * its MessageData to the handler that the message names. A message that is empty or deserializes
 * to null is only logged. A handler failure is logged, and the message is sent to the "priority"
 * queue with ErrorsCount raised by one.
 */
using System.Configuration;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Newtonsoft.Json;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.WebJob.Common;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.Queue.Exceptions;
using zenririx.Common.Queue.Factories;

namespace zenririx.SPNotifications.SAWebJob
{
    public class Functions
    {
        private static NameValueCollection _appSettings;

        public static async Task Init()
        {
            _appSettings = (NameValueCollection)ConfigurationManager.GetSection("appSettings");
            try
            {
                var settings = new NameValueCollection();
                settings.Add(_appSettings);

                var brokerTime = ConfigurationManager.AppSettings["lastBrokerTime"];
                if (!string.IsNullOrEmpty(brokerTime)) // take into account scheduler service downtime
                {
                    settings["lastBrokerTime"] = brokerTime;
                }

                var scheduler = await SchedulerProvider.GetOrCreateSchedulerAsync(settings);
            }
            catch (System.Exception ex)
            {
                // A failure is tracked with no message text and rethrown, so the caller sees that
                // no scheduler could be built.
                TrackException(null, ex);
                throw;
            }
        }

        public static async Task ProcessQueueMessage(string message)
        {
            QueueMessage queueMessage = null;
            try
            {
                if (string.IsNullOrEmpty(message))
                    throw new WrongMessageException();
                // TypeNameHandling.All lets the JSON name the concrete message and handler types,
                // and the binder resolves those names.
                var jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new QueueMessageTypesBinder() };
                queueMessage = JsonConvert.DeserializeObject<QueueMessage>(message, jsonSettings);

                if (queueMessage == null)
                    throw new WrongMessageException(message);
                
                //skip task if message processiong repeatedly failed
                if (queueMessage.ErrorsCount >= 10)
                    return;

                // Reached only when ErrorsCount is below 10. For example, a message that fails at
                // 9 is queued again as 10, and on its next receipt it returns above with no
                // telemetry.
                await queueMessage.MessageHandler.ExecuteAsync(queueMessage.MessageData);
                TrackEvent(queueMessage);
            }
            catch (WrongMessageException ex)
            {
                // Empty or unreadable messages are logged only and never queued again.
                TrackException(message, ex);
            }
            catch (System.Exception ex)
            {
                TrackException(message, ex);
                // queueMessage is still null when deserialization itself threw, so that message is
                // logged but not retried.
                if (queueMessage != null)
                {
                    queueMessage.ErrorsCount += 1;
                    new Common.Messages.QueueMessageSender("priority").AddToQueue(queueMessage);
                }
            }
        }

        /// <summary>
        /// message may be null, as it is from Init, and it is stored as the queueItemMessage
        /// property.
        /// </summary>
        private static void TrackException(string message, System.Exception exception)
        {
            var properties = new System.Collections.Generic.Dictionary<string, string>
            {
                {"queueItemMessage", message}
            };
            TelemetryLogger.TrackException(exception, properties);
        }

        private static void TrackEvent(QueueMessage message)
        {
            var properties = new System.Collections.Generic.Dictionary<string, string>
            {
                {"messageData", JsonConvert.SerializeObject(message.MessageData)}
            };
            TelemetryLogger.TrackEvent("MessageProcessed", properties);
        }
    }
}
