/*
 * Carries everything a delete action needs: the data access objects, the client context, the
 * failure flag, the action, a map from list IDs to list URLs, a config ID and the action types.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Repositories;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models
{
    public class BaseDeleteActionConfiguration
    {
        /// <summary>
        /// This constructor is internal, so only this assembly can create an instance. The
        /// retrievable configuration is fixed here, and its setter is private.
        /// </summary>
        internal BaseDeleteActionConfiguration(IRetrievableConfiguration configuration)
        {
            this.SetConfiguration(configuration);
        }

        public IRetrievableConfiguration Configuration { get; private set; }

        public UnitOfWork UnitOfWork { get; set; }

        public ClientContext Context { get; set; }

        public bool ActionWasFailed { get; set; }

        public ChangeLogRepository ChangeLogRepository { get; set; }

        public DataAccess.Entities.Action Action { get; set; }

        public Dictionary<Guid, string> MappedListIdsAndListUrls { get; set; }

        public int ConfigId { get; set; }

        public ActionType[] ActionTypes { get; set; }

        private void SetConfiguration(IRetrievableConfiguration configuration)
        {
            this.Configuration = configuration;
        }
    }
}
