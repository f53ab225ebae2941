using zenririx.SPNotifications.DataAccess.Entities;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.ListValues
{
    /// <summary>
    /// Represents repository for working with list item version values
    /// </summary>
    public class ListItemVersionValuesRepository : GenericRepository<ListItemVersionValue>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        public ListItemVersionValuesRepository(NotificationsContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns list item versions by change log id and items ids
        /// </summary>
        /// <param name="changeLogId"></param>
        /// <param name="itemIDs"></param>
        /// <returns></returns>
        public List<ListItemVersionValue> GetByChangeLogAndItemIds(int changeLogId, List<int> itemIDs) =>
             dbSet
                .Where(x => x.ChangeLogId == changeLogId && itemIDs.Contains(x.ItemId) && !x.MarkedForDelete)
                .ToList();

        /// <summary>
        /// Adds or updates list item version values
        /// </summary>
        /// <param name="values"></param>
        public void AddOrUpdate(params ListItemVersionValue[] values)
        {
            // Uses the Entity Framework migrations AddOrUpdate, matching rows by primary key:
            // existing rows are updated and new ones inserted.
            dbSet.AddOrUpdate(values);
        }

        /// <summary>
        /// Delete marked for delete list item version values
        /// </summary>
        /// <param name="changeLogId"></param>
        public void DeleteMarkedValues(int changeLogId)
            => DeleteItemsRecursive(
@"delete top (@batchDeleteSize) from ListItemVersionValues where ChangeLogId=@changeLogId and MarkedForDelete=1",
                 new SqlParameter("@batchDeleteSize", BatchDeleteItemsSize),
                 new SqlParameter("@changeLogId", changeLogId));
    }
}
