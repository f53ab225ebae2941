/*
 * Base for per-type aggregation value stores. A subclass only turns an AggregationValueModel into
 * its entity through GetItem, and this class saves, reads and deletes those rows, keyed by
 * aggregation id and item id.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;
using System.Data.Entity.Migrations;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
    public abstract class GenericValueRepository<T> : GenericRepository<T>, IValuesRepository where T : BaseValue, new()
    {
        protected GenericValueRepository(NotificationsContext context) : base(context)
        {
        }

        protected abstract T GetItem(AggregationValueModel model);

        /// <summary>
        /// Save aggregation values batch for aggregation
        /// </summary>
        public void AddOrUpdateValues(IEnumerable<AggregationValueModel> models)
        {
            // ToArray converts every model before the call; AddOrUpdate matches on the entity key,
            // updating existing rows and adding new ones, and nothing is written until the context
            // saves.
            var items = models.Select(GetItem).ToArray();
            dbSet.AddOrUpdate(items);
        }

        public BaseValue GetLastSavedValue(int aggregationId)
        {
            // Returns the aggregation's row with the highest ItemId, or null when it has none.
            return dbSet.Where(x => x.AggregationId == aggregationId)
                .OrderByDescending(x => x.ItemId).FirstOrDefault();
        }

        public IEnumerable<BaseValue> BatchDelete(IEnumerable<int> ids, int aggregationId)
        {
            // Rows are loaded first so each goes through the base Delete; ids with no row are
            // skipped, and the returned list holds only rows actually found.
            var items = dbSet.Where(x => x.AggregationId == aggregationId && ids.Contains(x.ItemId)).ToList();
            foreach (var item in items)
            {
                Delete(item);
            }
            return items.Cast<BaseValue>();
        }

        public IQueryable<BaseValue> GetQueryByAggregationId(int aggregationId) =>
            dbSet.Where(x => x.AggregationId == aggregationId);

        /// <summary>
        /// Folder rows are excluded, and only rows whose ParentItemId is in parentListItems match.
        /// </summary>
        public IQueryable<BaseValue> GetQueryByAggregationIdAndParentListItems(int aggregationId, int[] parentListItems) =>
            dbSet.Where(x => x.AggregationId == aggregationId && !x.IsFolder && parentListItems.Contains(x.ParentItemId));

        public IEnumerable<BaseValue> GetValuesByIds(IEnumerable<int> ids, int aggregationId)
        {
            return dbSet.Where(x => x.AggregationId == aggregationId && ids.Contains(x.ItemId)).ToList();
        }
    }
}
