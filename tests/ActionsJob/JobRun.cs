using System;
using System.Data.SqlClient;
using System.Linq;
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.Tests.ActionsJob
{
    /// <summary>
    /// One action of a configuration, queued as the notifications job queues it (its row, its list lock, its link to
    /// the configuration) and run as the ActionsWebJob's ActionRunLogger runs it: ActionFactory's handler for its type,
    /// then Execute (claim, run, completion or failure).
    /// </summary>
    internal static class JobRun
    {
        public static ActionStatus Run(ActionType type, Guid tenantId, string listUrl, int configurationId, Action<UnitOfWork, Action> link,
            params string[] otherListUrls)
        {
            int id;
            using (var uow = new UnitOfWork())
            {
                var action = uow.ActionsRepository.Add(tenantId, type, new[] { listUrl }.Concat(otherListUrls).Select(url => ActionIdentityProvider.GenerateLockId(tenantId, url)).ToArray(),
                    ActionIdentityProvider.GenerateHashForConfiguration(configurationId, type));
                link(uow, action);
                uow.Save();
                id = action.Id;
            }

            var factory = Activator.CreateInstance(typeof(BaseAction).Assembly.GetType("ActionFactory"));
            var handler = (BaseAction)factory.GetType().GetMethod("CreateAction").Invoke(factory, new object[] { type });
            handler.Execute(new ActionInfo { ActionId = id });

            using (var db = new NotificationsContext())
            {
                return (ActionStatus)db.Database.SqlQuery<int>("SELECT Status FROM Actions WHERE Id = @id", new SqlParameter("@id", id)).Single();
            }
        }
    }
}
