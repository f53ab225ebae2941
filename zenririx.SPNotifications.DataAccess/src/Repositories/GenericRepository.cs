/*
 * Wraps one entity set of a shared context with find, insert, delete and update, and runs raw
 * delete SQL repeatedly in batches. Insert, Delete and Update only change tracking state, so
 * nothing is written until SaveChanges is called on the context.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class GenericRepository<TEntity> where TEntity : class
    {
        internal NotificationsContext context;
        internal DbSet<TEntity> dbSet;

        public GenericRepository(NotificationsContext context)
        {
            this.context = context;
            this.dbSet = context.Set<TEntity>();
        }

        protected virtual int BatchDeleteItemsSize
        {
            get
            {
                // Read from app settings on every access; a missing or non-integer value falls
                // back to 1000.
                if (!int.TryParse(ConfigurationManager.AppSettings["sql:BatchDeleteSize"], out var size))
                {
                    size = 1000;
                }

                return size;
            }
        }

        public virtual TEntity GetByID(object id)
        {
            return dbSet.Find(id);
        }

        public virtual void Insert(TEntity entity)
        {
            dbSet.Add(entity);
        }

        public virtual void Delete(TEntity entityToDelete)
        {
            if (context.Entry(entityToDelete).State == EntityState.Detached)
            {
                dbSet.Attach(entityToDelete);
            }
            dbSet.Remove(entityToDelete);
        }

        public virtual void Update(TEntity entityToUpdate)
        {
            dbSet.Attach(entityToUpdate);
            // Marking the whole entity Modified makes SaveChanges update all of its columns.
            context.Entry(entityToUpdate).State = EntityState.Modified;
        }

        protected int DeleteItemsRecursive(string sql_delete, params SqlParameter[] parameters)
        {
            int rowsAffected = 0;

            while (true)
            {
                int affected = context.Database.ExecuteSqlCommand(sql_delete, parameters);
                rowsAffected += affected;

                // A batch smaller than the batch size ends the loop. With size 1000 and 2500 rows,
                // the runs affect 1000, 1000 and 500 rows, and 2500 is returned.
                if (affected < this.BatchDeleteItemsSize) break;

                // New parameter objects are built because a SqlParameter already used by one
                // command cannot be added to another.
                parameters = parameters.ToList().Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray();
            }

            return rowsAffected;
        }
    }
}
