/*
 * Takes an exclusive SQL Server application lock on a named resource without waiting, and keeps it
 * held by owning the context and the open transaction that the lock is tied to. TryAcquire returns
 * an instance when the lock is granted, or null when the lock is already held. Disposing the
 * instance ends the transaction and the context, which releases the lock.
 */
using System;
using System.Data.Common;

namespace zenririx.SPNotifications.DataAccess
{
    public sealed class DatabaseAppLock : IDisposable
    {
        /// <summary>
        /// The context and transaction both live as long as this object, because a
        /// transaction-owned lock lasts only as long as its transaction.
        /// </summary>
        private readonly NotificationsContext context;
        private readonly DbTransaction transaction;

        private DatabaseAppLock(NotificationsContext context, DbTransaction transaction)
        {
            this.context = context;
            this.transaction = transaction;
        }

        public static DatabaseAppLock TryAcquire(string resource)
        {
            var context = new NotificationsContext();
            DbTransaction transaction = null;
            bool success = false;

            try
            {
                var connection = context.Database.Connection;
                connection.Open();
                transaction = connection.BeginTransaction();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.Transaction = transaction;

                    // Transaction-owned exclusive lock that fails immediately if it is already held.
                    // See https://learn.microsoft.com/en-us/sql/relational-databases/system-stored-procedures/sp-getapplock-transact-sql?view=sql-server-ver15
                    command.CommandText =
                        @"DECLARE @result int;
                      EXEC @result = sp_getapplock @Resource = @lockResource, @LockMode = 'Exclusive', @LockOwner = 'Transaction', @LockTimeout = 0;
                      SELECT @result;";

                    var resourceParam = command.CreateParameter();
                    resourceParam.ParameterName = "@lockResource";
                    resourceParam.Value = resource;
                    command.Parameters.Add(resourceParam);

                    // sp_getapplock returns a negative code when the lock is not granted, so only
                    // zero or above counts as success.
                    success = Convert.ToInt32(command.ExecuteScalar()) >= 0;
                }

                return success ? new DatabaseAppLock(context, transaction) : null;
            }
            finally
            {
                // When the attempt fails or throws, nothing is handed out, so the transaction and
                // context are released here; on success, ownership passes to the returned
                // instance.
                if (!success)
                {
                    transaction?.Dispose();
                    context.Dispose();
                }
            }
        }

        public void Dispose()
        {
            // The transaction is disposed inside the using block, before the context, so the
            // transaction-owned lock ends before the connection is closed.
            using (context)
            {
                this.transaction.Dispose();
            }
        }
    }
}
