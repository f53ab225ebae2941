using zenririx.SPNotifications.DataAccess.Entities;
using System;

namespace zenririx.SPNotifications.Common.Subscriptions
{
    /// <summary>
    /// The base class which defines abstract method for subscription operation
    /// </summary>
    public abstract class BaseSubscriber
    {
        /// <summary>
        /// The configuration reference
        /// </summary>
        protected IRetrievableConfiguration Configuration;

        /// <summary>
        /// The list id
        /// </summary>
        protected Guid listId;

        /// <summary>
        /// Performs the subscription operation
        /// </summary>
        /// <param name="changeLog"></param>
        /// <param name="clientState"></param>
        /// <returns></returns>
        public abstract bool Subscribe(ChangeLog changeLog, string clientState);

        /// <summary>
        /// Saves the configuration for the later use
        /// </summary>
        /// <param name="configuration"></param>
        protected BaseSubscriber(IRetrievableConfiguration configuration, Guid listId)
        {
            // Subclasses read Configuration.WebUrl and TenantId, so the configuration must not be
            // null.
            this.Configuration = configuration;
            this.listId = listId;
        }
    }
}
