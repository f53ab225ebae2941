/*
 * Reads the rows that link an action id to a triggered action. One method returns the linked
 * triggered action with its change log loaded. The other builds a map of run-state flags for many
 * actions from a single joined query.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerUtilities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;


namespace zenririx.SPNotifications.DataAccess.Repositories.TriggeringActions.TriggeredActions
{
    public class TriggeredActionActionsRepository : GenericRepository<TriggeredActionAction>
    {
        public TriggeredActionActionsRepository(NotificationsContext context) : base(context)
        {
        }

        public TriggeredAction GetTriggeredActionByActionId(int actionId)
        {
            // Returns null when no link row has this action id. If several rows match, the first
            // one the database returns is used, because no order is applied.
            return dbSet.Where(x => x.ActionId == actionId).Include(x => x.TriggeredAction.ChangeLog).FirstOrDefault()?.TriggeredAction;
        }

        public Dictionary<int, ConfigurationRunState> GetConfigurationRunStates(IEnumerable<int> actionIds)
        {
            // Copying the ids into a list enumerates the caller's sequence only once and lets the
            // query use it as a Contains filter.
            var ids = actionIds.ToList();
            // Joins each link row to its triggered action and projects only the columns the result
            // needs, so no full entities are loaded.
            var items = dbSet.Join(
                context.TriggeredActions,
                triggeredActionAction => triggeredActionAction.TriggeredActionId,
                triggeredAction => triggeredAction.Id,
                (triggeredActionAction, triggeredAction) => new { triggeredActionAction, triggeredAction }
                )
            .Where(h => ids.Contains(h.triggeredActionAction.ActionId))
            .Select(h => new
            {
                h.triggeredActionAction.ActionId,
                h.triggeredAction.Info,
                h.triggeredAction.Disabled,
                h.triggeredAction.NeedToDelete,
                h.triggeredAction.IsDeleted
            })
            .ToList();

            var dic = new Dictionary<int, ConfigurationRunState>();

            foreach (var item in items)
            {
                // Indexer assignment means a repeated action id overwrites the earlier entry
                // instead of throwing. Ids with no matching row are absent from the result, so an
                // empty input yields an empty dictionary.
                dic[item.ActionId] = new ConfigurationRunState()
                {
                    Info = item.Info,
                    Disabled = item.Disabled,
                    NeedToDelete = item.NeedToDelete,
                    IsDeleted = item.IsDeleted
                };
            }

            return dic;
        }
    }
}
