/*
 * Deletes a metadata-inheritance configuration and the data tied to it for the running action. The
 * work uses its own unit of work rather than the one passed in. The action, the failure flag and
 * the unit of work are stored in fields first, because GetDeleteConfiguration reads them. One
 * transaction removes the source and target change-log column references and the definitions, and
 * a second removes the configuration's other actions. User errors and then the configuration
 * itself are deleted through the subclass hook, followed by a final save.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using System;
using System.Collections.Generic;
using System.Transactions;
using zenririx.SPNotifications.Common;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Metadata
{
    public abstract class BaseDeleteMetadataAction : BaseDeleteAction
    {
        private bool actionWasFailed;
        private UnitOfWork unitOfWork;
        private Action feedAction;
        private MetadataInheritance metadataConfig;
        /// <summary>
        /// Action types handed to the delete configuration for cleanup, read from app settings when
        /// the instance is created.
        /// </summary>
        private ActionType[] cleanUpActionTypes = AppConfig.MIActionConfigCleanUpActionTypes;

        public override void DoInternalWork(UnitOfWork unitOfWorkDoNotUse, Action action, bool wasFailed)
        {
            this.feedAction = action;
            this.actionWasFailed = wasFailed;

            using (this.unitOfWork = new UnitOfWork())
            {
                this.metadataConfig = this.unitOfWork.MetadataActionsRepository.GetMetadataByActionId(action.Id);
                if (this.metadataConfig == null)
                {
                    // An action with no metadata configuration ends here without logging or
                    // deleting anything.
                    return;
                }

                this.Logger = new MetadataActionLog(this.metadataConfig, action, this.GetActionName());
                this.Logger.LogEvent(Resources.UI_LogEvent_Starting_Delete);

                this.BaseDeleteActionConfiguration = this.GetDeleteConfiguration();
                // This scope completes only after both the column references and the definitions
                // are deleted and saved.
                using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }))
                {
                    var refs = new List<ChangeLogColumnReference>() { this.metadataConfig.SourceChangeLogColumnRef,this.metadataConfig.TargetChangeLogColumnRef };
                    this.DeleteChangeLogColumnsRefs(refs);
                    this.DeleteDefinitions();
                    this.unitOfWork.Save();
                    scope.Complete();
                }

                using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted }))
                {
                    // Removes the configuration's other actions by id, keeping the action that is
                    // currently running.
                    this.unitOfWork.ActionsRepository.DeleteMIActionsExceptCurrent(this.metadataConfig.Id, action.Id);
                    scope.Complete();
                }

                this.DeleteUserErrors(this.metadataConfig.Type);

                // The subclass removes the configuration entity, and the Save that follows commits
                // it.
                this.DeleteConfiguration(this.unitOfWork, this.metadataConfig);

                this.unitOfWork.Save();
                this.Logger.LogEvent(Resources.UI_LogEvent_Finished_Delete);
            }
        }

        protected override BaseDeleteActionConfiguration GetDeleteConfiguration()
        {
            var result = new BaseDeleteActionConfiguration(this.metadataConfig)
            {
                Action = this.feedAction,
                UnitOfWork = this.unitOfWork,
                ActionWasFailed = this.actionWasFailed,
                ChangeLogRepository = unitOfWork.ChangeLogRepository,
                Context = GetClientContext(this.metadataConfig),
                ActionTypes = this.cleanUpActionTypes,
                ConfigId = metadataConfig.Id,
                MappedListIdsAndListUrls = new Dictionary<Guid, string>
                {
                    { this.metadataConfig.SourceListId, this.metadataConfig.SourceListUrl }
                }
            };

            // The source list is always mapped, and the target is added only when its id differs.
            // Dictionary.Add would throw if source and target were the same list.
            if (!result.MappedListIdsAndListUrls.ContainsKey(this.metadataConfig.TargetListId))
            {
                result.MappedListIdsAndListUrls.Add(this.metadataConfig.TargetListId, this.metadataConfig.TargetListUrl);
            }

            return result;
        }

        protected abstract void DeleteConfiguration(UnitOfWork unitOfWork, MetadataInheritance metadataConfig);
    }
}
