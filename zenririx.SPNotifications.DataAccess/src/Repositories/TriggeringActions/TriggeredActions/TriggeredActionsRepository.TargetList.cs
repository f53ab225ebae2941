/*
 * Loads every triggered action that points at one target list, matching both the list's id and its
 * server-relative URL, together with each action's change log.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;

namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.TriggeredActions
{
    public partial class TriggeredActionsRepository : RetrieveActionConfigurationBaseRepository<TriggeredAction>
    {
        public List<TriggeredAction> GetByTargetListId(Guid targetListId, string listServerRelativeUrl)
        {
            // Unlike GetActiveByListId, this also returns actions flagged NeedToDelete or
            // Disabled.
            context.Configuration.ProxyCreationEnabled = false;
            var actions = context.TriggeredActions.Where(ta => ta.TargetListId == targetListId && ta.TargetListUrl == listServerRelativeUrl).Include(x => x.ChangeLog).ToList();
            context.Configuration.ProxyCreationEnabled = true;
            return actions;

        }
    }
}
