/*
 * Handles SharePoint remote one-way item events by turning each allowed event into a queue message
 * for the web hook handler. ProcessOneWayEvent first checks an app-setting switch, then a per-web
 * request counter kept in the memory cache, then looks up the list's receiver client state, which
 * it caches per web URL and list id. When a client state is found, it goes into a
 * NotificationsQueueMessage that is sent to the queue. Failures are logged to telemetry and never
 * rethrown. The three limits are read from app settings on every access.
 */
using Microsoft.SharePoint.Client.EventReceivers;
using zenririx.Common.SPAccessProvider.ContextProviders;
using zenririx.SPApps.Common.ServerUtilities.Cache;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.WebJob.QueueMessages;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.WebHooks;
using System;
using System.Collections.Generic;
using System.Configuration;
using zenririx.SPNotifications.Common.Messages;

namespace zenririx.SPNotifications.API.Services
{
	public class RemoteEventReciever : IRemoteEventService
	{
		public static int RECEIVER_TimePeriodForRequestsCounting
		{
			get
			{
				// int.Parse throws when the setting is missing or not a number, so each of these
				// three settings must be present.
				return int.Parse(ConfigurationManager.AppSettings["Receiver:TimePeriodForRequestsCounting"]);
			}
		}

		public static int RECEIVER_LimitRequestsCount
		{
			get
			{
				return int.Parse(ConfigurationManager.AppSettings["Receiver:LimitRequestsCount"]);
			}
		}

		public static int RECEIVER_TimePeriodForClientStateCaching
		{
			get
			{
				return int.Parse(ConfigurationManager.AppSettings["Receiver:TimePeriodForClientStateCaching"]);
			}
		}

		public SPRemoteEventResult ProcessEvent(SPRemoteEventProperties properties)
		{
			// Synchronous events get an empty result, and nothing is processed for them.
			return new SPRemoteEventResult();
		}

		public void ProcessOneWayEvent(SPRemoteEventProperties properties)
		{
			// Every event is ignored silently unless the setting is "true" in any letter case.
			if (!string.Equals(ConfigurationManager.AppSettings["ProcessEventReceivers"], "true", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			var itemProperties = properties.ItemEventProperties;

			try
			{
				if (CheckIfLimitExceed(itemProperties))
				{
					TelemetryLogger.TrackEvent("EventReceiverLimitExceed", new Dictionary<string, string>() { { "ListId", itemProperties.ListId.ToString() }, { "WebUrl", itemProperties.WebUrl.ToString() } });
					return;
				}

				var id = itemProperties.ListId;

				var weburl = UrlUtility.CombineUrl(itemProperties.WebUrl, "/");

				TelemetryLogger.TrackEvent("EventReciverCame", new Dictionary<string, string>() { { "ListId", itemProperties.ListId.ToString() }, { "WebUrl", itemProperties.WebUrl.ToString() } });
				
				//try to find Client state for the current List
				var entry = MemoryCacheMgr<string>.AddOrGetExisting(new CacheEntry<string>(string.Format("{0}_{1}", itemProperties.WebUrl, id), null), RECEIVER_TimePeriodForClientStateCaching);

				// Locking the shared cache entry means concurrent events for the same list load
				// the client state only once; later callers read the stored value.
				lock (entry)
				{
					if (string.IsNullOrEmpty(entry.Value))
					{
						try
						{
							var listClientContextProvider = GetContext(itemProperties.ListId, weburl);

							if (listClientContextProvider == null)
							{
								throw new Exception("Context is empty");
							}

							var receiverClientState = new EventReceiversManager(listClientContextProvider).GetReceiverClientState(id);

							entry.Value = receiverClientState;
						}
						catch(Exception ex)
						{
							TelemetryLogger.TrackException(ex, new Dictionary<string, string>() { { "ListId", itemProperties.ListId.ToString() }, { "WebUrl", itemProperties.WebUrl.ToString() }, { "Method", "RemoteEventReciever.ProcessOneWayEvent.ReadClientState" } });
						}
					}
				}

				var clientState = entry.Value;

				// An event with no client state is dropped after it is logged.
				if (string.IsNullOrEmpty(clientState))
				{
					TelemetryLogger.TrackException("ReceivereclientStateIsEmpty", new Dictionary<string, string>() { { "ListId", itemProperties.ListId.ToString() }, { "WebUrl", itemProperties.WebUrl.ToString() } });
					return;
				}

				//get from event reciver client state
				var queueMessage = new NotificationsQueueMessage()
				{
					MessageHandler = new WebHookDataMessageHandler(),
					MessageData =
					{
						["ClientStateKey"] = clientState
					}
				};

				new QueueMessageSender().AddToQueue(queueMessage);
			}
			catch (Exception ex)
			{
				TelemetryLogger.TrackException(ex, new Dictionary<string, string>() { { "ListId", itemProperties.ListId.ToString() }, { "WebUrl", itemProperties.WebUrl.ToString() }, { "Method", "RemoteEventReciever.ProcessOneWayEvent" } });
			}
		}

		public Microsoft.SharePoint.Client.ClientContext GetContext(Guid listId, string webUrl)
		{
			return new SP2019DeploymentContextProvider(webUrl)?.GetContext();
		}

		private bool CheckIfLimitExceed(SPRemoteItemEventProperties itemProperties)
		{
			bool limitExceed = false;

			// There is one counter per web URL, and a null URL is counted under the empty key. The
			// counter holds the number of events accepted for that web while the cache entry
			// lives.
			var cacheEntry = MemoryCacheMgr<int>.AddOrGetExisting(new CacheEntry<int>(itemProperties.WebUrl ?? "", 0), RECEIVER_TimePeriodForRequestsCounting);

			lock (cacheEntry)
			{
				// For example, with a limit of 3, the first three events raise the counter to 3
				// and pass. The fourth finds 3, is not counted and is reported as over the limit.
				if (cacheEntry.Value < RECEIVER_LimitRequestsCount)
				{
					cacheEntry.Value++;
				}
				else
				{
					limitExceed = true;
				}
			}

			return limitExceed;
		}
	}
}
