/*
 * Processes the data of a calculation entity tied to an action. It loads the entity and re-enables
 * it if disabled. It copies the latest stored user error into the entity's Info, lets the subclass
 * process the data, and marks initialization complete. Entities not found or flagged NeedToDelete
 * are skipped. Paging helpers keep the last processed list item ID in Action.ActionData so a later
 * run can resume from it. After ten or more failures, HandleError registers an action that
 * disables the configuration.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.ActionsWebJob.DisableConfiguration;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    public abstract class BaseInitAction<T>: BaseTransactionalAction where T: IInitCalculationInfo
    {
        protected bool ActionWasFailed { get; private set; }
        protected Action Action { get; private set; }
        protected UnitOfWork UnitOfWork { get; private set; }
        protected T CalculationEntity { get; private set; }
        public abstract void ProcessData(T calculationEntity, UnitOfWork unitOfWork, Action action, bool wasFailed);
        protected abstract T LoadCalculationEntity(UnitOfWork unitOfWork, Action action);

        public override void DoInternalWork(UnitOfWork unitOfWork, Action action, bool wasFailed)
        {
            // Stored first because EnableConfiguration, the paging helpers and
            // SaveActionLastItemID read these properties.
            Action = action;
            ActionWasFailed = wasFailed;
            UnitOfWork = unitOfWork;

            CancellationToken.ThrowIfCancellationRequested();

            CalculationEntity = LoadCalculationEntity(unitOfWork, action);
            
            if (CalculationEntity != null)
            {
                // The entity is enabled and its error info updated before ProcessData, and
                // InitComplete runs only if ProcessData returns without throwing.
                if (!CalculationEntity.NeedToDelete)
                {
                    EnableConfiguration();
                    CheckWasFailed(CalculationEntity, unitOfWork, wasFailed);
                    ProcessData(CalculationEntity, unitOfWork, action, wasFailed);
                    InitComplete(CalculationEntity, unitOfWork);
                }
            }
        }
        
        protected virtual void EnableConfiguration()
        {
            if (CalculationEntity.Disabled)
            {
                CalculationEntity.Disabled = false;
                CalculationEntity.Info = InfoModel.RemoveDisablingFlag(CalculationEntity.Info);
                UnitOfWork.Save();
            }
        }

        protected void CheckWasFailed(T calculationEntity, UnitOfWork unitOfWork, bool wasFailed)
        {
            var info = InfoModel.FromJson(calculationEntity.Info);
            CalculationType type = calculationEntity.GetCalculationType();

            if (unitOfWork.UserErrorRepository.Count(type, calculationEntity.Id) > 0)
            { 
                // HasErrors follows wasFailed, so a run that is not a retry clears it even when
                // errors are stored; Error takes the message of the last error returned by Get.
                info.HasErrors = wasFailed;
                info.Error = unitOfWork.UserErrorRepository.Get(type, calculationEntity.Id).Last().ErrorMessage;
                calculationEntity.Info = info.ToJson();
                unitOfWork.Save();
            }
        }
        
        /// <summary>
        /// The base call marks the action failed in its own UnitOfWork, so the action is reread
        /// from a new one to see that status. The threshold of 10 matches the FailureCount check in
        /// BaseTransactionalAction.Execute. CalculationEntity is whatever the latest DoInternalWork
        /// loaded.
        /// </summary>
        protected override void HandleError(int jobId)
        {
            base.HandleError(jobId);
            using (var unitOfWork = new UnitOfWork())
            {
                var action = unitOfWork.ActionsRepository.GetByID(jobId);
                if (action != null && action.Status == ActionStatus.Failed && action.FailureCount >= 10) {
                    DisableConfigurationActionRegistrator<T>.RegisterDisableConfigurationAction(CalculationEntity);
                }
            }
        }

        protected void InitComplete(T calculationEntity, UnitOfWork unitOfWork)
        {
            var info = InfoModel.FromJson(calculationEntity.Info);
            // A fresh model carries only InitializationCompleted and ItemsProcessed, so other Info
            // values, including the error data written by CheckWasFailed, are not copied over.
            var model = new InfoModel()
            {
                InitializationCompleted = true,
                ItemsProcessed = info.ItemsProcessed
            };
            calculationEntity.Info = model.ToJson();
            unitOfWork.Save();
        }
        
        protected int? GetPositionItemId()
        {
            return GetActionDataLastSavedItem();
        }

        /// <summary>
        /// Example: ActionData "57" yields PagingInfo "Paged=TRUE&amp;p_ID=57", and non-numeric
        /// ActionData yields p_ID=0. Only a missing Action gives a null position.
        /// </summary>
        protected ListItemCollectionPosition GetPosition()
        {
            ListItemCollectionPosition position = null;
            int? id = GetPositionItemId();

            if (id.HasValue)
            {
                position = new ListItemCollectionPosition()
                {
                    PagingInfo = string.Format(@"Paged=TRUE&p_ID={0}", id)
                };
            }
            return position;
        }

        /// <summary>
        /// Stores the Id of the collection's last item and saves; an empty collection leaves
        /// ActionData unchanged and returns false.
        /// </summary>
        protected bool SaveActionLastItemID(ListItemCollection collection)
        {
            bool result = false;

            if (0 < collection.Count)
            {
                var item = collection[collection.Count - 1];
                Action.ActionData = item.Id.ToString();
                UnitOfWork.Save();
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns null when no action is set, the parsed number when ActionData is an integer, and
        /// 0 otherwise, including for null ActionData.
        /// </summary>
        protected int? GetActionDataLastSavedItem()
        {
            if (Action == null)
            {
                return null;
            }
            int result;

            if (int.TryParse(Action.ActionData, out result))
            {
                return result;
            }
            return 0;
        }
    }
}
