/*
 * Stores and trims UserError rows, keyed by a calculation id plus a calculation type held as an
 * int. Get and Count both build on GetQueryable, so they share one filter. Removal takes three
 * forms: by age against Created, by calculation, and by capping each calculation's rows at a given
 * count. The first two hand parameterized batch SQL to the inherited DeleteItemsRecursive.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.Paging;
using zenririx.SPApps.Common.PagingResult;
using zenririx.SPApps.Common.UserClaims;
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class UserErrorRepository : GenericRepository<UserError>
    {
        public UserErrorRepository(NotificationsContext context) : base(context)
        { }

        public List<UserError> Get(CalculationType type, int id)
        {
            return GetQueryable(type, id).ToList();
        }

        public IQueryable<UserError> GetQueryable(CalculationType type, int id)
        {
            return dbSet.Where(x => x.CalculationType == (int)type && x.CalculationId == id);
        }

        public int Count(CalculationType type, int id)
        {
            return GetQueryable(type, id).Count();
        }

        /// <summary>
        /// tiks is compared directly with the Created column, so it must be in the same units as
        /// that column.
        /// </summary>
        public int RemoveOlderThen(long tiks)
        {
            return DeleteByOlderThan(tiks);
        }

        public void DeleteById(int id)
        {
            // Find returns an entity already tracked by the context without querying the database.
            var item = dbSet.Find(id);
            Delete(item);
        }

        private int DeleteByOlderThan(long tiks)
        {
            return DeleteItemsRecursive("delete top (@batchDeleteSize) from UserErrors where Created < @tiks", 
                new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                new SqlParameter("@tiks", tiks));
        }

        public void DeleteMoreThen(int count)
        {
            // Grouping runs in the database, and the result is materialized before any delete
            // starts. With count 100, a group holding 130 rows yields ItemsToDeleteCount 30, and
            // DeleteAllNeeded then removes that calculation's 30 oldest rows.
            var itemsToDelete = dbSet
                .GroupBy(ue => new { ue.CalculationId, ue.CalculationType })
                .Where(grouped => grouped.Count() > count)
                .Select(grouped => new
                {
                    grouped.Key.CalculationId,
                    grouped.Key.CalculationType,
                    ItemsToDeleteCount = grouped.Count() - count
                }).ToList();

            foreach (var item in itemsToDelete)
            {
                DeleteAllNeeded(item.ItemsToDeleteCount, item.CalculationType, item.CalculationId);
            }
        }

        /// <summary>
        /// Deletes the count oldest rows by Created, at most BatchDeleteItemsSize rows per
        /// statement. The loop stops once count reaches zero or below, or a statement deletes nothing. Because the loop is
        /// do-while, one statement always runs, even when count starts at zero.
        /// </summary>
        private void DeleteAllNeeded(int count, int type, int id)
        {
            do
            {
                // With an illustrative batch size of 1000 and a count of 2500, the statements ask
                // for 1000, then 1000, then 500 rows.
                var rowsCount = count < BatchDeleteItemsSize ? count : BatchDeleteItemsSize;
                // The subquery orders by Created ascending, so the oldest rows of that calculation
                // are removed first.
                var removedRows = context.Database.ExecuteSqlCommand("DELETE FROM UserErrors WHERE Id IN (SELECT TOP(@rowsCount) Id FROM UserErrors WHERE CalculationType=@calcTyle AND CalculationId=@calcId order by Created)",
                     new SqlParameter("@rowsCount", rowsCount),
                     new SqlParameter("@calcTyle", type),
                     new SqlParameter("@calcId", id));
                // The loop subtracts the rows actually removed, not the number requested. A
                // statement that removes nothing ends the loop.
                if (removedRows == 0)
                {
                    break;
                }

                count -= removedRows;
            } while (count > 0);
        }

        public void DeleteByCalculationIdAndType(int id, CalculationType type)
        {
            // The count returned by DeleteItemsRecursive is discarded here.
            DeleteItemsRecursive("DELETE TOP (@batchDeleteSize) from UserErrors where CalculationType=@calcTyle AND CalculationId=@calcId", 
                new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                new SqlParameter("@calcTyle", (int)type),
                new SqlParameter("@calcId", id));
        }
    }
}
