/*
 * Serves as the shared base for the per-type aggregation value stores. Subclasses only convert a
 * model into their entity through GetItem, while this class queries, upserts and deletes the rows
 * of one aggregation. Rows are selected by AggregationId and list ItemId, and ParentItemId ties an
 * item to its parent.
 */
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
    public abstract class GenericValueRepository<T> : GenericRepository<T>, IValuesRepository where T : BaseValue, new()
    {
        protected GenericValueRepository(NotificationsContext context) : base(context){

        }

        protected abstract T GetItem(AggregationValueModel model);

        public IQueryable<BaseValue> GetQueryByAggregationId(int aggregationId)
        {
            return dbSet.Where(x => x.AggregationId == aggregationId);
        }

        public IQueryable<BaseValue> GetQueryByAggregationIdAndParentListItems(int aggregationId, int[] parentListItems)
        {
            // Folder rows are excluded, so only plain items under the given parents are returned.
            return dbSet.Where(x => x.AggregationId == aggregationId && !x.IsFolder && parentListItems.Contains(x.ParentItemId));
        }

        public void AddOrUpdateValues(IEnumerable<AggregationValueModel> models)
        {
            var values = models.Select(GetItem).ToArray();
            // AddOrUpdate matches existing rows by primary key, updating those it finds and
            // inserting the rest.
            dbSet.AddOrUpdate(values);
        }

        public IEnumerable<BaseValue> GetValuesByIds(IEnumerable<int> ids, int aggregationId)
        {
            return dbSet.Where(x => x.AggregationId == aggregationId && ids.Contains(x.ItemId)).ToList();
        }

        public BaseValue GetLastSavedValue(int aggregationId)
        {
            // The row with the highest ItemId counts as the last saved one, or null if the
            // aggregation has no rows.
            return dbSet.Where(x => x.AggregationId == aggregationId).OrderByDescending(x => x.ItemId).FirstOrDefault();
        }

        public IEnumerable<BaseValue> BatchDelete(IEnumerable<int> ids, int aggregationId)
        {
            // Rows are loaded first so each one can go through Delete and then be returned to the
            // caller.
            var items = dbSet.Where(x => x.AggregationId == aggregationId && ids.Contains(x.ItemId)).ToList();
            foreach(var item in items)
            {
                Delete(item);
            }

            return items;
        }
    }
}
