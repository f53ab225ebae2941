/*
 * Data access contract for stored values, with every lookup and delete scoped by an aggregation
 * id. The query methods return IQueryable, so callers can keep filtering or paging before the
 * database runs the query. Batch deletion returns the values it removed.
 */
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
    public interface IValuesRepository
    {
        void AddOrUpdateValues(IEnumerable<AggregationValueModel> models);
        BaseValue GetLastSavedValue(int aggregationId);
        IEnumerable<BaseValue> BatchDelete(IEnumerable<int> ids, int aggregationId);
        IQueryable<BaseValue> GetQueryByAggregationId(int aggregationId);
        IQueryable<BaseValue> GetQueryByAggregationIdAndParentListItems(int aggregationId, int[] parentListItems);
        IEnumerable<BaseValue> GetValuesByIds(IEnumerable<int> ids, int aggregationId);
    }
}
