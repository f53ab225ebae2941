/*
 * Removes a calculated expression and the records that depend on it. DoInternalWork loads the
 * expression for the action and stops quietly if none exists. Otherwise it stores the action, unit
 * of work and failure flag, which GetDeleteConfiguration later reads. It then deletes change-log
 * column references and definitions in one transaction. Other actions tied to the expression are
 * removed in a second transaction. Last, user errors are deleted and the subclass removes the
 * expression itself before a final save.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Models;
using zenririx.SPNotifications.ActionsWebJob.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using System.Linq;
using System.Transactions;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions
{
    public abstract class BaseDeleteCalculatedExpressionAction : BaseDeleteAction
    {
        /// <summary>
        /// Set only by DoInternalWork; GetDeleteConfiguration reads these, so it is valid only
        /// after that method has stored them.
        /// </summary>
        DataAccess.Entities.Action _actionObject;
        bool _actionWasFailed;
        UnitOfWork _unitOfWork;
        CalculatedExpression _calculatedExpreesion;

        // The kind InitCalculatedExpressionAction stores the expression's webhook definitions under.
        DataAccess.Entities.ActionType[] _actionTypes = { DataAccess.Entities.ActionType.Expression };

        DataAccess.Entities.Action GetTheAction()
        {
            return _actionObject;
        }
        void SetAction(DataAccess.Entities.Action value)
        {
            _actionObject = value;
        }

        bool GetActionWasFailed()
        {
            return _actionWasFailed;
        }
        void SetActionWasFailed(bool value)
        {
            _actionWasFailed = value;
        }

        UnitOfWork GetUnitOfWork()
        {
            return _unitOfWork;
        }
        void SetUnitOfWork(UnitOfWork value)
        {
            _unitOfWork = value;
        }

        CalculatedExpression GetTheCalculatedExpression()
        {
            return _calculatedExpreesion;
        }
        void SetCalculatedExpression(CalculatedExpression value)
        {
            _calculatedExpreesion = value;
        }

        public override void DoInternalWork(UnitOfWork unitOfWork, DataAccess.Entities.Action action, bool wasFailed)
        {
            SetUnitOfWork(unitOfWork);
            SetAction(action);
            SetActionWasFailed(wasFailed);

            // When no expression is linked to the action, nothing is logged or deleted.
            SetCalculatedExpression(unitOfWork.CalculatedExpressionActionRepository.GetExpressionByActionId(action.Id));

            if (GetTheCalculatedExpression() == null)
                return;

            // Replaces the inherited logger with one bound to this expression and action for the
            // rest of the run.
            Logger = new global::CalculatedExpressionAction(GetTheCalculatedExpression(), action, GetActionName());

            Logger.LogEvent("Starting to delete the configuration.");

            // Built only after the fields above are set, because GetDeleteConfiguration reads all
            // of them.
            BaseDeleteActionConfiguration = GetDeleteConfiguration();
            // Column references and definitions are removed and saved as one unit; if Complete is
            // not reached, that work is not committed.
            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {
                DeleteChangeLogColumnsRefs(
                    GetTheCalculatedExpression().ChangeLogColumnRefs.ToList());
                DeleteDefinitions();

                unitOfWork.Save();

                transaction.Complete();
            }

            using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {
                // Removes the other actions on this expression and keeps the running one.
                unitOfWork
                    .ActionsRepository
                    .DeleteCEActionsExceptCurrent(GetTheCalculatedExpression().Id, action.Id);

                transaction.Complete();
            }

            // Runs outside both transaction scopes, so it relies on the final Save alone.
            DeleteUserErrors(GetTheCalculatedExpression().Type);
            DeleteConfiguration(unitOfWork, GetTheCalculatedExpression());

            unitOfWork.Save();

            Logger.LogEvent("Deleting cofiguration is finished.");
        }

        /// <summary>
        /// Subclasses remove the expression record itself; it is called after the dependent records
        /// are gone.
        /// </summary>
        protected abstract void DeleteConfiguration(UnitOfWork unitOfWork, CalculatedExpression configuration);

        /// <summary>
        /// The delete settings cover only the expression's target list, mapped from its id to its
        /// URL.
        /// </summary>
        protected override BaseDeleteActionConfiguration GetDeleteConfiguration()
        {
            return new BaseDeleteActionConfiguration(GetTheCalculatedExpression())
            {
                Action = GetTheAction(),
                UnitOfWork = GetUnitOfWork(),
                ActionWasFailed = GetActionWasFailed(),
                ChangeLogRepository = GetUnitOfWork().ChangeLogRepository,
                Context = GetClientContext(GetTheCalculatedExpression()),
                ActionTypes = _actionTypes,
                ConfigId = GetTheCalculatedExpression().Id,
                MappedListIdsAndListUrls = new System.Collections.Generic.Dictionary<System.Guid, string>
                {
                    {GetTheCalculatedExpression().TargetListId, GetTheCalculatedExpression().TargetListUrl}
                }
            };
        }
    }
}
