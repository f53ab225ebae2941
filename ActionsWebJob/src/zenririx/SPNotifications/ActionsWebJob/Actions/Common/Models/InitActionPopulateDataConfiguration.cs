/*
 * Bundles the inputs for populating data: a client context, the lists to read, the action type, a
 * force-load flag and the manager that updates items.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.ValueProviders.ItemsProcessingManagers;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models
{
    public class InitActionPopulateDataConfiguration
    {
        public InitActionPopulateDataConfiguration()
        {
            // The list collection starts empty rather than null.
            this.ListsDataInfo = new List<ListDataInfo>();
        }

        public ClientContext Context { get; set; }

        public List<ListDataInfo> ListsDataInfo { get; set; }

        public ActionType ActionType { get; set; }

        public bool ForceLoad { get; set; }

        public ItemsProcessingBaseManager ItemsUpdater { get; set; }
    }
}
