/*
 * Retries failed actions whose types a derived class chooses. It loads recent actions that have
 * failed often, rebuilds each one's configuration through an action handler, and probes its
 * SharePoint targets with a processor chosen by reflection. If the targets are available, it
 * queues a delete message built by a message provider. Otherwise, for configurations that notify
 * users, it mails the user at most about once a day and marks the action notified. Derived classes
 * decide how successful configurations are logged and how the start and end of the run are
 * tracked.
 */
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

internal abstract class FailedActionRetryJob<T> : CleanupJobBase where T : IRetrievableConfiguration
{
    private readonly ProcessorFactory<T> _processorFactory;
    private readonly ActionHandlerFactory<T> _actionHandlerFactory;
    private readonly MessageProvidersFactory<T> _messageProviderFactory;
    /// <summary>
    /// Holds the action types passed to the repository query. The constructor sets an empty list,
    /// so a derived class must call SetActionTypes to choose which failed actions are picked up.
    /// </summary>
    private List<ActionType> _supportedTaskTypes;

    public FailedActionRetryJob()
    {
        _processorFactory = new ProcessorFactory<T>();
        _actionHandlerFactory = new ActionHandlerFactory<T>();
        _messageProviderFactory = new MessageProvidersFactory<T>();
        SetActionTypes(new List<ActionType>());
    }

    private ProcessorFactory<T> ProcessorFactory => _processorFactory;


    private ActionHandlerFactory<T> ActionHandlerFactory => _actionHandlerFactory;


    private MessageProvidersFactory<T> MessageProviderFactory => _messageProviderFactory;

    protected List<ActionType> GetActionTypes()
    {
        return _supportedTaskTypes;
    }

    protected void SetActionTypes(List<ActionType> value)
    {
        _supportedTaskTypes = value;
    }

    /// <summary>
    /// The repository result is turned into a list before filtering, so both filters run in memory.
    /// An action qualifies when FailureCount is 10 or more and CreatedTime falls within the last 24
    /// hours in UTC; for example, a run at noon UTC keeps actions created after noon the previous
    /// day.
    /// </summary>
    private Action[] GetFiledActionsToRetry(UnitOfWork unitOfWork)
    {
        DateTime targetedExecutionTime = DateTime.UtcNow.AddDays(-1);
        var failingActionsToClear = unitOfWork.ActionsRepository.GetByStatusAndActionTypes(ActionStatus.Failed, GetActionTypes()).ToList()
            .Where(s => s.FailureCount >= 10).Where(s => s.CreatedTime > targetedExecutionTime).ToArray();
        return failingActionsToClear;
    }

    public override void Run(UnitOfWork unitOfWork)
    {
        Action[] tasksToRetry = GetFiledActionsToRetry(unitOfWork);

        var applicationInsightInfo = new TelemetryInfo();
        applicationInsightInfo.Metrics.Add("TotalTasksToClear", tasksToRetry.Length);
        string taskIds = string.Join(",", tasksToRetry.Select(s => s.Id));
        applicationInsightInfo.Properties.Add("ActionsToClear", "[" + taskIds + "]");
        TrackRunStart(applicationInsightInfo);

        string successfulIds = string.Empty;
        int successfulTasks = 0;
        // Each action is handled inside its own try block, so a failing action is logged and the
        // loop moves on to the next one.
        foreach (var task in tasksToRetry)
        {
            try
            {
                T config = GetTaskConfiguration(unitOfWork, task);
                if (config != null)
                {
                    // If no processor type matches the configuration, CreateProcessor returns null
                    // and the IsAvailable call throws; the catch below then records the failure
                    // with the action id.
                    using (IStatusProbe statusProbe = ProcessorFactory.CreateProcessor(config))
                    {
                        if (statusProbe.IsAvailable())
                        {
                            IMessageProvider messageProvider = CreateMessageProvider(config);
                            EnqueueDeleteMessage(messageProvider);
                            // AppendActionLog is given the text collected so far, and whatever it
                            // returns is appended to that text.
                            successfulIds += AppendActionLog(successfulIds, config);
                            successfulTasks++;
                        }
                        else
                        {
                            var userNotification = config as IUserNotification;
                            if (userNotification != null)
                            {
                                DateTime? lastNotifyDate = userNotification.LastNotifyDate;
                                // Mail goes out only when the user has never been notified or was
                                // last notified more than a day ago, so repeated runs do not mail
                                // the same user on every pass.
                                if (!lastNotifyDate.HasValue || lastNotifyDate < DateTime.Now.AddDays(-1))
                                {
                                    NotificationsMailSender notificationsMailSender = new NotificationsMailSender();
                                    bool mailSent = notificationsMailSender.SendFailedActionExecutionErrorNotification(config);

                                    if (mailSent)
                                    {
                                        //Setting action's flag IsNotified as true should be the very last step, in order to avoid sending
                                        //a mail to user if exception is thrown before that
                                        var notificationHandler = ActionHandlerFactory.CreateHandler(task.ActionType);
                                        notificationHandler.MarkNotified(unitOfWork, task.Id.ToString());
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var trackException = new TelemetryInfo();
                trackException.Properties = new Dictionary<string, string>();
                trackException.Properties.Add("Wrong Action To Clear", task.Id.ToString());
                TelemetryLogger.TrackException(ex, trackException);
            }
        }

        // Properties is filled by a nested collection initializer, which calls the indexer on the
        // dictionary TelemetryInfo already holds instead of creating a new one.
        TrackRunEnd(new TelemetryInfo
        {
            Properties =
            {
                ["Tasks With Updated Flag"] = successfulTasks.ToString(),
                ["Successful Task Ids"] = successfulIds
            }
        });
    }

    /// <summary>
    /// Picks the handler for the action's type and has it load the configuration using the action
    /// id as text; a null result makes Run skip the action.
    /// </summary>
    private T GetTaskConfiguration(UnitOfWork unitOfWork, Action task)
    {
        var handler = ActionHandlerFactory.CreateHandler(task.ActionType);
        return handler.Retrieve(unitOfWork, task.Id.ToString());
    }

    /// <summary>
    /// Builds the delete message with DeleteMethodType.Update and hands it to a new
    /// QueueMessageSender.
    /// </summary>
    private void EnqueueDeleteMessage(IMessageProvider messageProvider)
    {
        NotificationsQueueMessage deleteMessage = messageProvider.GetDeleteMessage(DeleteMethodType.Update);
        new QueueMessageSender().AddToQueue(deleteMessage);
    }

    private IMessageProvider CreateMessageProvider(T config)
    {
        return MessageProviderFactory.GetProvider(config);
    }

    protected abstract string AppendActionLog(string successfulIds, T config);

    protected abstract void TrackRunStart(TelemetryInfo p0);

    protected abstract void TrackRunEnd(TelemetryInfo p0);
}
