/*
 * Reads the links between actions and aggregations: it finds the aggregation an action belongs to,
 * lists an aggregation's init actions, and maps action ids to the run flags of their aggregations.
 * Each method queries the inherited dbSet of AggregationAction rows, and the last one also joins
 * the context's Aggregations set.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations
{
	public class AggregationActionRepository : GenericRepository<AggregationAction>
	{
		public AggregationActionRepository(NotificationsContext context) : base(context)
		{
		}

		public Aggregation GetAggregationByActionId(int actionId)
		{
			// Include loads the aggregation and its ChangeLog in the same query. If several rows
			// link the action, only the first one returned is used.
			var item = dbSet.Where(x => x.ActionId == actionId)
						.Include(x => x.Aggregation.ChangeLog)
						.FirstOrDefault();

			// Returns null when no link exists for the action.
			return item?.Aggregation;
		}

		public List<Action> GetAggregationInitActions(int aggregationId)
		{
			return dbSet.Where(x => x.AggregationId == aggregationId && x.Action != null)
						.Include(x => x.Action)
						.Select(x => x.Action)
						.Where(a => a.ActionType == ActionType.InitAggregation)
						.ToList();
		}

		public Dictionary<int, ConfigurationRunState> GetConfigurationRunStates(IEnumerable<int> actionIds)
		{
			// The input is enumerated once, into a list, before it is used inside the query.
			var ids = actionIds.ToList();
			var result = dbSet.Join(
					context.Aggregations,
					aggregationAction => aggregationAction.AggregationId,
					aggregation => aggregation.Id,
					(aggregationAction, aggregation) => new
					{
						aggregationAction,
						aggregation
					})
				.Where(h => ids.Contains(h.aggregationAction.ActionId))
				.Select(h => new
				{
					ActionId = h.aggregationAction.ActionId,
					Info = h.aggregation.Info,
					Disabled = h.aggregation.Disabled,
					NeedToDelete = h.aggregation.NeedToDelete,
					IsDeleted = h.aggregation.IsDeleted
				}).ToList();


			var res = new Dictionary<int, ConfigurationRunState>();
			foreach (var item in result)
			{
				// This uses the indexer rather than Add, so an action linked to two aggregations
				// keeps the later row instead of throwing. Ids with no match are simply absent
				// from the result.
				res[item.ActionId] = new ConfigurationRunState
				{
					Info = item.Info,
					Disabled = item.Disabled,
					NeedToDelete = item.NeedToDelete,
					IsDeleted = item.IsDeleted

				};
			}

			return res;
		}
	}
}
