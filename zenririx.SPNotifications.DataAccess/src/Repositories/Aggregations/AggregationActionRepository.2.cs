/*
 * Looks up aggregations through their AggregationAction link rows: one query goes from an action
 * id to its aggregation, and the other lists an aggregation's init actions. Both run at once
 * against the base repository's dbSet.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations
{
    public class AggregationActionRepository : GenericRepository<AggregationAction>
    {
        public AggregationActionRepository(NotificationsContext context) : base(context)
        {
        }

        public Aggregation GetAggregationByActionId(int actionId)
        {
            // Takes the first link row for the action and loads its aggregation with the change
            // log; gives null when no link row has this action id.
            return dbSet.Where(x => x.ActionId == actionId)
                        .Include(x => x.Aggregation.ChangeLog)
                        .FirstOrDefault()?.Aggregation;
        }

        public List<Entities.Action> GetAggregationInitActions(int aggregationId)
        {
            // Link rows without an Action are dropped before projecting, so the list has no null
            // entries; only InitAggregation actions remain.
            return dbSet.Where(x => x.AggregationId == aggregationId && x.Action != null)
                .Include(x => x.Action)
                .Select(x => x.Action)
                .Where(a => a.ActionType == ActionType.InitAggregation)
                .ToList();
        }
    }
}
