/*
 * Takes one raw queue message, turns it into a QueueMessage that names its own handler type, and
 * runs that handler inside a transaction scope. Empty or unreadable messages are logged and
 * dropped. Any other failure is logged, and the message is sent back to the queue with its
 * ErrorsCount raised by one. Once a message reaches 10 errors, it is logged one last time and
 * discarded. Each outcome is reported to telemetry through LogError or LogSuccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Newtonsoft.Json;
using zenririx.Common.Queue.Exceptions;
using zenririx.Common.Queue.Factories;
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.WebJob.Common;

namespace zenririx.SPNotifications.WebJob
{
    /// <summary>
    /// Available functions
    /// </summary>
    public class Functions
    {
        // Mono 6.8 does not implement the TransactionScope constructors with TransactionScopeAsyncFlowOption (the
        // one with options throws NotImplementedException). The handlers' work runs synchronously, on one thread.
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Process queue messages
        /// </summary>
        /// <param name="message">The raw message data</param>
        public static async Task ProcessQueueMessage(string message)
        {
            var transactionOptions = new TransactionOptions()
            {
                IsolationLevel = IsolationLevel.ReadUncommitted,
                Timeout = TimeSpan.FromSeconds(20)
            };

            // This is declared outside the try so the general catch can tell whether
            // deserialization worked. If it is still null there, nothing can be requeued.
            QueueMessage queueMessage = null;
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    throw new WrongMessageException();
                }

                // TypeNameHandling.All lets the JSON pick the concrete handler and data types, and
                // QueueMessageTypesBinder resolves those type names.
                var jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new QueueMessageTypesBinder() };
                queueMessage = JsonConvert.DeserializeObject<QueueMessage>(message, jsonSettings);
                if (queueMessage == null)
                {
                    throw new WrongMessageException(message);
                }

                // This is the retry limit. For example, a message that fails on deliveries with
                // counts 0 to 9 comes back with ErrorsCount 10 and stops here.
                if (queueMessage.ErrorsCount >= 10)
                {
                    // When MessageData is empty, FirstOrDefault gives a pair with a null Key, so
                    // the check below falls back to fixed text.
                    var messageData =  queueMessage.MessageData.FirstOrDefault();
                    var dataJson = messageData.Key != null ? $"{messageData.Key}: {messageData.Value}" : "No data inside message!";
                    TelemetryLogger.TrackException(
                        "Message fails with more then 10 times",
                        new Dictionary<string, string>
                        {
                            {"AddNewActionFromQueueData", message},
                            {"MessageFailed10TimesData", dataJson}
                        });
                    return;
                }

                // Under Mono, the constructor without TransactionScopeAsyncFlowOption is used.
                using (var scope = IsMono ? new TransactionScope(TransactionScopeOption.Required, transactionOptions) : new TransactionScope(TransactionScopeOption.Required, transactionOptions, 
                    TransactionScopeAsyncFlowOption.Enabled))
                {
                    await queueMessage.MessageHandler.ExecuteAsync(queueMessage.MessageData);
                    // If ExecuteAsync throws, Complete is skipped and disposing the scope rolls
                    // the transaction back.
                    scope.Complete();
                    LogSuccess(queueMessage);
                }
            }
            catch (WrongMessageException exception)
            {
                // A malformed message is not requeued, because the same text would fail again.
                LogError(message, exception);
            }
            catch (Exception exception)
            {
                LogError(message, exception);
                // The message is requeued only if it was deserialized, carrying its raised
                // ErrorsCount toward the limit of 10.
                if (queueMessage != null)
                {
                    queueMessage.ErrorsCount++;
                    new QueueMessageSender().AddToQueue(queueMessage);
                }
            }
        }

        /// <summary>
        /// Log error
        /// </summary>
        /// <param name="message">Original message</param>
        /// <param name="exception">Exception</param>
        private static void LogError(string message, Exception exception)
        {
            TelemetryLogger.TrackException(
                exception,
                new Dictionary<string, string>
                {
                    {"AddNewActionFromQueueData", message}
                });
        }

        /// <summary>
        /// Log success
        /// </summary>
        /// <param name="message">Success message</param>
        private static void LogSuccess(QueueMessage message)
        {
            // When MessageData is null, Data is logged as an empty string.
            TelemetryLogger.TrackEvent(
                "AddedNewAction",
                new Dictionary<string, string>
                {
                    {"ActionType", message.MessageHandler.GetType().Name},
                    {"Data", message.MessageData != null ? JsonConvert.SerializeObject(message.MessageData) : string.Empty}
                });
        }
    }
}
