/*
 * Reads, counts and prunes UserError rows, which are keyed by a calculation type and a calculation
 * id. The reads share one query built by GetQueryable. Bulk removals run raw SQL in batches of
 * BatchDeleteItemsSize, either through DeleteItemsRecursive or through the loop in
 * DeleteAllNeeded.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Entity;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class UserErrorRepository : GenericRepository<UserError>
    {
        public UserErrorRepository(NotificationsContext context) : base(context)
        {
        }

        public List<UserError> Get(CalculationType type, int id)
        {
            return GetQueryable(type, id).ToList();
        }

        public IQueryable<UserError> GetQueryable(CalculationType type, int id)
        {
            // The enum is cast to int outside the lambda because the CalculationType column is
            // compared as an int.
            int typeAsInt = (int)type;
            return dbSet.Where(x => x.CalculationType == typeAsInt && x.CalculationId == id);
        }

        public int Count(CalculationType type, int id)
        {
            return GetQueryable(type, id).Count();
        }

        public int RemoveOlderThen(long tiks)
        {
            return DeleteByOlderThan(tiks);
        }

        public void DeleteById(int id)
        {
            var entity = dbSet.Find(id);
            Delete(entity);
        }

        private int DeleteByOlderThan(long tiks)
        {
            // Created is compared with a tick count, so rows whose Created value is below tiks are
            // removed in batches.
            return DeleteItemsRecursive(@"delete top (@batchDeleteSize) from UserErrors where Created < @tiks",
                new SqlParameter("@batchDeleteSize", this.BatchDeleteItemsSize),
                new SqlParameter("@tiks", tiks)
                );
        }

        public void DeleteMoreThen(int count)
        {
            // Groups the errors by calculation and keeps only groups over the limit. For example,
            // with count 100, a group of 130 yields ItemsToDeleteCount 30.
            var itemsToDelete = dbSet
                .GroupBy(ue => new { ue.CalculationId, ue.CalculationType })
                .Where(grouped => grouped.Count() > count)
                .Select(grouped => new
                {
                    grouped.Key.CalculationId,
                    grouped.Key.CalculationType,
                    ItemsToDeleteCount = grouped.Count() - count
                })
                .ToList();

            foreach (var item in itemsToDelete)
            {
                // The per-group work runs one group at a time with separate delete statements.
                DeleteAllNeeded(item.ItemsToDeleteCount, item.CalculationType, item.CalculationId);
            }
        }

        void DeleteAllNeeded(int count, int type, int id)
        {
            do
            {
                // Deletes the smaller of the remaining count and the batch size. With a batch size
                // of 1000 and a count of 2500, the batches are 1000, 1000 and 500.
                int top = count < this.BatchDeleteItemsSize ? count : this.BatchDeleteItemsSize;

                // The rows are ordered by Created, so the oldest errors of the calculation go
                // first; top is an int concatenated into the SQL text.
                int deleted = context.Database.ExecuteSqlCommand("DELETE FROM UserErrors WHERE Id IN (SELECT TOP("
                    + top + ") Id FROM UserErrors WHERE CalculationType=@calcTyle AND CalculationId=@calcId order by Created)"
                    , new SqlParameter("@calcTyle", type), new SqlParameter("@calcId", id));

                // Stops when nothing was deleted, so the loop cannot spin once the rows run out.
                if (deleted == 0)
                {
                    break;
                }

                count -= deleted;
            } while (count > 0);
        }

        public void DeleteByCalculationIdAndType(int id, CalculationType type)
        {
            // Removes every error of one calculation, batch by batch.
            DeleteItemsRecursive(@"DELETE TOP (@batchDeleteSize) from UserErrors where CalculationType=@calcTyle AND CalculationId=@calcId",
                new SqlParameter("@batchDeleteSize", this.BatchDeleteItemsSize),
                new SqlParameter("@calcTyle", (int)type),
                new SqlParameter("@calcId", id));
        }
    }
}
