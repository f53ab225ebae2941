/*
 * Runs each subscription mechanism for one list, webhooks first and then event receivers, passing
 * both the same change log and client state. It succeeds when at least one subscriber returns
 * true. When none succeed, it throws NoSubscriptionAttachedException listing the failing
 * subscriber type names. Exceptions thrown by a subscriber are not caught here.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;

namespace zenririx.SPNotifications.Common.Subscriptions
{
    public class SubscriptionManager : BaseSubscriber
    {
        public SubscriptionManager(IRetrievableConfiguration configuration, Guid listId)
            : base(configuration, listId)
        { }

        public override bool Subscribe(ChangeLog changeLog, string clientState)
        {
            var subscribers = GetSubscribers();

            // Record successful and unsuccessful operations
            var successList = new List<string>();
            var failedList = new List<string>();

            // Loop through all subscribers
            foreach (var subscriber in subscribers)
            {
                // Execute the subscription
                var name = subscriber.GetType().Name;
                if (subscriber.Subscribe(changeLog, clientState))
                {
                    successList.Add(name);
                }
                else
                {
                    failedList.Add(name);
                }
            }

            // Throw an exception when no subscription is attached
            if (successList.Count == 0)
            {
                // Example: if both WebHooksSubscriber and EventReceiversSubscriber return false,
                // the message names both. If one returns false and the other true, the method
                // returns true and the failure is not reported.
                throw new NoSubscriptionAttachedException(Configuration.WebUrl, this.listId, failedList);
            }

            return true;
        }

        protected BaseSubscriber[] GetSubscribers()
        {
            return new BaseSubscriber[] {
                new WebHooksSubscriber(
                    Configuration,
                    this.listId
                ),
                new EventReceiversSubscriber(
                    Configuration,
                    this.listId
                )
            };
        }
    }
}
