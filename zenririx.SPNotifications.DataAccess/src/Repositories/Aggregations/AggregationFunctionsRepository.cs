/*
 * Reads aggregation functions from the inherited dbSet, either all of them or only those not
 * restricted to number calculations.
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
			// When getAll is false, functions flagged OnlyForNumberCalculations are dropped. The
			// results are sorted by Order.
			return dbSet.Where(x => getAll || !x.OnlyForNumberCalculations).OrderBy(x => x.Order).ToArray();
		}

		public AggregationFunction GetById(int id)
		{
			return dbSet.Where(x => x.Id == id).FirstOrDefault();
		}
	}
}
