/*
 * Reads aggregation function definitions from the base repository's set, sorted by their Order
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations
{
    public class AggregationFunctionsRepository : GenericRepository<AggregationFunction>
    {
        public AggregationFunctionsRepository(NotificationsContext context) : base(context)
        {
        }

        public IEnumerable<AggregationFunction> Get(bool getAll)
        {
            // With getAll false, functions flagged OnlyForNumberCalculations are left out; ToArray
            // runs the query immediately.
            return dbSet
                .Where(x => getAll || !x.OnlyForNumberCalculations)
                .OrderBy(x => x.Order)
                .ToArray();
        }

        public AggregationFunction GetById(int id)
        {
            // Gives null when no function has this id.
            return dbSet.Where(x => x.Id == id).FirstOrDefault();
        }
    }
}
