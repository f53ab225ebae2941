/*
 * Renews webhook subscriptions whose expiration falls in a window around today, as a cleanup job
 * whose IsEnabled returns true. Run loads the definitions and groups them by subscription key. For
 * each group it looks up each definition's configuration and change log through accessors chosen
 * by action type. The first definition with an active configuration and a change log is written
 * once through a handler from the factory, and on success RenewSubscription puts the same new
 * expiration on the rest of the group. Definitions that cannot be renewed get a null expiration
 * and a telemetry event, and the unit of work is saved after each group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.Common.Subscriptions;

internal sealed class ExpiredWebHookProcessor : CleanupJobBase
{
    /// <summary>
    /// Builds the disposable subscriber handler that writes a change log for a configuration and
    /// action type; one factory serves the whole run.
    /// </summary>
    private readonly HandlerFactory<IRetrievableConfiguration> _handlerFactory;
    /// <summary>
    /// Picks, per action type, the accessor that loads a configuration by id and reads its change
    /// log.
    /// </summary>
    private readonly ActionTypeResolver<IRetrievableConfiguration> _actionTypeResolver;

    public ExpiredWebHookProcessor()
    {
        _handlerFactory = new HandlerFactory<IRetrievableConfiguration>();
        _actionTypeResolver = new ActionTypeResolver<IRetrievableConfiguration>();
    }

    public override bool IsEnabled
    {
        get { return true; }
    }

    private HandlerFactory<IRetrievableConfiguration> GetHandlerFactory()
    {
        return _handlerFactory;
    }

    private ActionTypeResolver<IRetrievableConfiguration> GetActionTypeResolver()
    {
        return _actionTypeResolver;
    }

    /// <summary>
    /// Batch telemetry is sent before any work and the tallies after all groups; renewed and
    /// notRenewed count only write attempts, not definitions cleared for a missing configuration or
    /// change log.
    /// </summary>
    public override void Run(UnitOfWork s)
    {
        var webhookActionDefinitions = GetWebhookActionDefinitions(s);
        // Definitions that share a subscription key form one group, so one successful write can
        // renew all of them.
        var groupedByUrl = webhookActionDefinitions.GroupBy(x => GetWebhookActionDefinitionSubscriptionKey(x));
        GetRenewedNotTrackEvent(webhookActionDefinitions.ToList());
        var renewed = 0;
        var notRenewed = 0;

        foreach (var groupedWebhookActionDefinitions in groupedByUrl)
        {
            // The walk goes on past inactive configurations, but the first active one ends the
            // group whether its write succeeds, fails or has no change log.
            foreach (var v in groupedWebhookActionDefinitions)
            {
                try
                {
                    var configuration = GetConfiguration(s, v.SourceId, v.ActionType);

                    // A missing, disabled, deleted or to-be-deleted configuration lets the
                    // subscription lapse, so its expiration is cleared.
                    if (configuration == null || configuration.Disabled || configuration.IsDeleted || configuration.NeedToDelete)
                    {
                        v.ExpirationDate = null;
                        GetVerification(v);
                    }
                    else
                    {
                        var changeLog = GetActionChangeLog(s, configuration, v.ActionType);

                        // With no change log there is nothing to write: this definition is cleared
                        // and the rest of the group is left as loaded.
                        if (changeLog == null)
                        {
                            v.ExpirationDate = null;
                            GetNoAccess(v);
                            break;
                        }

                        using (var retrivableSubscriber = GetHandlerFactory().CreateHandler(configuration, v.ActionType))
                        {
                            // One new expiration is made here and given to every sibling that
                            // RenewSubscription renews.
                            var newExpirationDate = WebHooksSubscriber.GenerateExpirationDate();

                            // Only a successful write renews the group; after a failed write every
                            // expiration in the group keeps its loaded value.
                            if (retrivableSubscriber.TryWriteChangeLog(changeLog, v.StateKey, newExpirationDate))
                            {
                                RenewSubscription(s, groupedWebhookActionDefinitions.ToList(), v, newExpirationDate);
                                renewed++;
                            }
                            else
                            {
                                notRenewed++;
                            }
                        }

                        // Ends the group after the single write attempt, successful or not.
                        break;
                    }
                }
                catch (Exception e)
                {
                    // A failure on one definition is logged with its Id, SourceId and ActionType,
                    // its expiration is cleared, and the walk goes on to the next sibling.
                    TelemetryLogger.TrackException(e, new TelemetryInfo
                    {
                        Properties = new Dictionary<string, string>
                        {
                            {"WebhookActionDefinitionId", v.Id.ToString()},
                            {"WebhookActionDefinitionListId", v.SourceId.ToString()},
                            {"WebhookActionDefinitionActionType", v.ActionType.ToString()}
                        }
                    });
                    v.ExpirationDate = null;
                }
            }

            // Changes are saved once per group, after all of its definitions are settled.
            s.Save();
        }

        GetRenewedNotTrackEvent(renewed, notRenewed);
    }

    /// <summary>
    /// Applies the new expiration to the written definition and to each sibling that still has an
    /// active configuration and a change log; any other sibling is cleared and reported.
    /// </summary>
    private void RenewSubscription(UnitOfWork s, List<WebHookActionDefinition> webhookActionDefinitions, WebHookActionDefinition webHookActionDefinition, DateTime expirationDate)
    {
        webHookActionDefinition.ExpirationDate = expirationDate;

        // The written definition is left out by reference, and each sibling gets the same
        // configuration and change-log tests that Run applies.
        foreach (var d in webhookActionDefinitions.Where(x => x != webHookActionDefinition).ToList())
        {
            var entity = GetConfiguration(s, d.SourceId, d.ActionType);

            if (entity != null && !entity.Disabled && !entity.IsDeleted && !entity.NeedToDelete)
            {
                var changeLog = GetActionChangeLog(s, entity, d.ActionType);
                // A sibling whose configuration has no change log is cleared, not renewed.
                d.ExpirationDate = changeLog != null ? expirationDate : (DateTime?)null;

                if (changeLog == null)
                {
                    GetNoAccess(d);
                }
            }
            else
            {
                d.ExpirationDate = null;
                GetVerification(d);
            }
        }
    }

    /// <summary>
    /// Fetches definitions whose expiration lies between two days before today and six days after,
    /// using local DateTime.Today; GetExpiredInDate decides whether the ends are included.
    /// </summary>
    private List<WebHookActionDefinition> GetWebhookActionDefinitions(UnitOfWork s)
    {
        var aWeekEndDay = DateTime.Today.AddDays(-2); // days as 48H are no need yet, just to be sure 
        var fromDay = DateTime.Today.AddDays(6);  // expired from 6 days forword
        return s.WebHookActionDefinitionRepository.GetExpiredInDate(aWeekEndDay, fromDay);
    }

    /// <summary>
    /// The listId passed in is the definition's SourceId, and the accessor is chosen anew from the
    /// action type on each call.
    /// </summary>
    private IRetrievableConfiguration GetConfiguration(UnitOfWork s, int listId, ActionType actionType)
    {
        return GetActionTypeResolver().GetHandler(actionType).GetById(s, listId);
    }

    /// <summary>
    /// The unit of work is not used; the accessor for the action type reads the change log from the
    /// configuration.
    /// </summary>
    private ChangeLog GetActionChangeLog(UnitOfWork s, IRetrievableConfiguration configuration, ActionType actionType)
    {
        return GetActionTypeResolver().GetHandler(actionType).GetChangeLog(configuration);            
    }

    /// <summary>
    /// Reports the batch size and its SourceIds, so SourceIds 4 and 9 give "{4 , 9}"; an empty
    /// batch gives "{}" and a Count of 0.
    /// </summary>
    private void GetRenewedNotTrackEvent(List<WebHookActionDefinition> webHookActionDefinition)
    {
        var lists = string.Join(" , ", webHookActionDefinition.Select(x => x.SourceId));

        TelemetryLogger.TrackEvent("WebhookRenewal", new TelemetryInfo
        {
            Metrics = new Dictionary<string, double>() {{"Count", webHookActionDefinition.ToList().Count}},
            Properties = new Dictionary<string, string>()
            {
                {"StartTime", DateTime.Now.ToString(CultureInfo.InvariantCulture)},
                {"Subscription Lists", "{" + lists + "}"}
            }
        });
    }

    /// <summary>
    /// Sends the final tallies as strings; both are "0" when no write was attempted.
    /// </summary>
    private void GetRenewedNotTrackEvent(int renewed, int notRenewed)
    {
        TelemetryLogger.TrackEvent("WebhookRenewalResult", new TelemetryInfo
        {
            Properties = new Dictionary<string, string>
            {
                {"Renewed", renewed.ToString()},
                {"Not Renewed", notRenewed.ToString()},
                {"StartTime", DateTime.Now.ToString(CultureInfo.InvariantCulture)}
            }
        });
    }

    /// <summary>
    /// Reports a definition that was cleared because its configuration had no change log.
    /// </summary>
    private void GetNoAccess(WebHookActionDefinition definition)
    {
        TelemetryLogger.TrackEvent("WebhookWithNoAccess", new TelemetryInfo
        {
            Properties = new Dictionary<string, string>
            {
                {"WebhookActionDefinitionListId", definition.SourceId.ToString()},
                {"WebhookActionDefinitionStateKey", definition.StateKey.ToString()},
                {"WebhookActionDefinitionActionType", definition.ActionType.ToString()}
            }
        });
    }

    /// <summary>
    /// Reports a definition that was cleared because its configuration was missing, disabled,
    /// deleted or marked for deletion.
    /// </summary>
    private void GetVerification(WebHookActionDefinition definition)
    {
        TelemetryLogger.TrackEvent("WebhookActionDefinitionNotVerified", new TelemetryInfo
        {
            Properties = new Dictionary<string, string>
            {
                {"WebhookActionDefinitionListId", definition.SourceId.ToString()},
                {"WebhookActionDefinitionStateKey", definition.StateKey.ToString()},
                {"WebhookActionDefinitionActionType", definition.ActionType.ToString()}
            }
        });
    
    }
    
}
