/*
 * Base for init actions that load a calculation entity and hand it to a derived ProcessData,
 * keeping paging progress in the action's ActionData. DoInternalWork stores the action, failure
 * flag and unit of work and records the starting item id. It then loads the entity and stops when
 * it is null, marked for deletion or being disabled. Otherwise it re-enables the entity, copies
 * the latest user error into Info, runs ProcessData and marks initialization complete. The paging
 * helpers turn the saved item id into a list position, save the last item of each page and detect
 * a page that made no progress. HandleError registers a disable action after repeated failures.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.ActionsWebJob.DisableConfiguration;
using zenririx.SPNotifications.ActionsWebJob.Exceptions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using Entities = zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    using Entities = zenririx.SPNotifications.DataAccess.Entities; // inside the namespace: zenririx.SPNotifications.Entities (011) hides the alias above
    public abstract class BaseInitAction<T> : BaseTransactionalAction where T : IInitCalculationInfo
    {
        protected bool ActionWasFailed { get; private set; }
        protected Entities.Action Action { get; private set; }
        protected UnitOfWork UnitOfWork { get; private set; }
        protected T CalculationEntity { get; private set; }
        /// <summary>
        /// The saved item id at the start of the run, which ThrowIfNoProgress compares against.
        /// </summary>
        private int? _positionItemId;

        public abstract void ProcessData(T calculationEntity, UnitOfWork unitOfWork, Entities.Action action, bool wasFailed);
        protected abstract T LoadCalculationEntity(UnitOfWork unitOfWork, Entities.Action action);

        public override void DoInternalWork(UnitOfWork unitOfWork, Entities.Action action, bool wasFailed)
        {
            Action = action;
            ActionWasFailed = wasFailed;
            UnitOfWork = unitOfWork;
            // Captured before ProcessData saves new positions, so the starting point is kept.
            _positionItemId = GetActionDataLastSavedItem();

            CancellationToken.ThrowIfCancellationRequested();
            CalculationEntity = LoadCalculationEntity(unitOfWork, action);

            if (CalculationEntity == null) return;
            if (CalculationEntity.NeedToDelete) return;
            
            var infoHelper = InfoModel.FromJson(CalculationEntity.Info);
            // A configuration in the middle of being disabled is left alone.
            if (infoHelper.Disabling) return;
            
            EnableConfiguration();
            CheckWasFailed(CalculationEntity, unitOfWork, wasFailed);
            ProcessData(CalculationEntity, unitOfWork, action, wasFailed);
            InitComplete(CalculationEntity, unitOfWork);
        }

        /// <summary>
        /// Acts only on a disabled entity: it clears the flag, strips the disabling flag from Info
        /// and saves.
        /// </summary>
        protected virtual void EnableConfiguration()
        {
            if (CalculationEntity.Disabled)
            {
                CalculationEntity.Disabled = false;
                CalculationEntity.Info = InfoModel.RemoveDisablingFlag(CalculationEntity.Info);
                UnitOfWork.Save();
            }
        }

        /// <summary>
        /// Acts only when user errors exist. HasErrors becomes wasFailed, so it is false on a
        /// successful run, and Error takes the last stored message.
        /// </summary>
        protected void CheckWasFailed(T calculationEntity, UnitOfWork unitOfWork, bool wasFailed)
        {
            var infoHelper = InfoModel.FromJson(calculationEntity.Info);
            CalculationType calculationType = calculationEntity.GetCalculationType();
            int userErrorCount = unitOfWork.UserErrorRepository.Count(calculationType, calculationEntity.Id);

            if (userErrorCount > 0)
            {
                infoHelper.HasErrors = wasFailed;
                infoHelper.Error = unitOfWork.UserErrorRepository.Get(calculationType, calculationEntity.Id)
                    .Last().ErrorMessage;
                calculationEntity.Info = infoHelper.ToJson();
                unitOfWork.Save();
            }
        }

        protected override void HandleError(int jobId)
        {
            base.HandleError(jobId);

            using (var unit = new UnitOfWork())
            {
                // A fresh unit reloads the action; a disable action is registered only once it is
                // Failed with at least 10 failures.
                if (unit.ActionsRepository.GetByID(jobId) is Entities.Action action && 
                    action.Status == ActionStatus.Failed && 
                    action.FailureCount >= 10)
                {
                    DisableConfigurationActionRegistrator<T>.RegisterDisableConfigurationAction(CalculationEntity);
                }
            }
        }

        /// <summary>
        /// Info is replaced, keeping only ItemsProcessed and InitializationCompleted; fields such
        /// as HasErrors and Error are dropped.
        /// </summary>
        protected void InitComplete(T calculationEntity, UnitOfWork unitOfWork)
        {
            var infoHelper = InfoModel.FromJson(calculationEntity.Info);
            var itemsCollectProcessed = infoHelper.ItemsProcessed;

            var info = new InfoModel
            {
                InitializationCompleted = true,
                ItemsProcessed = itemsCollectProcessed
            };

            calculationEntity.Info = info.ToJson();
            unitOfWork.Save();
        }

        protected int? GetPositionItemId()
        {
            return GetActionDataLastSavedItem();
        }

        /// <summary>
        /// Returns null only when there is no action. A saved id of 250 gives
        /// "Paged=TRUE&amp;p_ID=250", and unparsable ActionData gives p_ID=0.
        /// </summary>
        protected ListItemCollectionPosition GetPosition()
        {
            ListItemCollectionPosition position = null;
            int? positionItemId = GetPositionItemId();
            
            if (positionItemId != null)
            {
                position = new ListItemCollectionPosition
                {
                    PagingInfo = $"Paged=TRUE&p_ID={positionItemId}"
                };
            }

            return position;
        }

        /// <summary>
        /// An empty page saves nothing and returns false.
        /// </summary>
        protected bool SaveActionLastItemID(ListItemCollection collection)
        {
            bool success=false;
            if (0 < collection.Count)
            {
                ListItem lastItem = collection[collection.Count - 1];
                Action.ActionData = lastItem.Id.ToString();
                UnitOfWork.Save();
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Null without an action, the parsed ActionData otherwise, and 0 when ActionData is not an
        /// integer.
        /// </summary>
        protected int? GetActionDataLastSavedItem()
        {
            if (Action == null)
                return null;

            int itemId;

            if (Int32.TryParse(Action.ActionData, out itemId))
            {
                return itemId;
            }
            
            return 0;
        }

        /// <summary>
        /// Throws when the run started past item 0 and the saved id has not moved beyond it. For
        /// example, a start at 250 still at 250 throws, and one at 300 passes; a start at 0 never
        /// throws.
        /// </summary>
        protected void ThrowIfNoProgress()
        {
            int? actionDataLastSavedItem = GetActionDataLastSavedItem();
            if (_positionItemId > 0 && _positionItemId != null)
            {
                if ((actionDataLastSavedItem <= _positionItemId) && actionDataLastSavedItem != null)
                    throw new InitNoProgressException(_positionItemId, actionDataLastSavedItem);
            }
        }
    }
}
