/*
 * Specialises the generic triggering-action manager for scheduled actions, keyed by the action id
 * given at construction. It maps the cron expression, start time, time zone, filter and nested
 * execution configurations between the DTO and the entity. It builds queue messages through
 * ScheduledActionsMessageProvider and uses the scheduled-action repositories for storage. The base
 * class drives creation and replacement, while this class supplies the id handling that lets a
 * replacement action take a new id and carry its history across. Run marks the action in progress
 * before it queues the run message.
 */
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using zenririx.Common.ServiceData.TriggeringActions.ScheduledActions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.Common.Messages;
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Providers;
using zenririx.CSOM.DataProviders;
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.SAWebJob.Providers;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Json;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;

namespace zenririx.SPNotifications.API.Configuration.TriggeringConfigurations
{
    class ScheduledActionsConfigurationManager : TriggeringActionsConfigurationManager<ScheduledAction, ScheduledActionDTO, ScheduledActionExecutingConfigurations>
    {
        #region Constructors

        /// <summary>
        /// Fixed for the lifetime of the manager; GetEntity reloads by this id whenever the cached
        /// entity has been cleared.
        /// </summary>
        private Guid ActionId { get; set; }
        public ScheduledActionsConfigurationManager(Guid actionId, UnitOfWork unitOfWork, QueueMessageSender manager)
            :base(unitOfWork, manager)
        {
            ActionId = actionId;
        }
        /// <summary>
        /// The entity passed in is cached at once, so no repository lookup happens until the cache
        /// is cleared.
        /// </summary>
        public ScheduledActionsConfigurationManager(ScheduledAction action, UnitOfWork unitOfWork, QueueMessageSender manager)
            :base(action, unitOfWork, manager)
        {
            ActionId = action.Id;
        }
        #endregion
        public bool ActionIsRunning()
        {
            // Reading Entity loads the action on first use, so this throws if no action exists for
            // ActionId.
            return (Entity.Status == zenririx.SPNotifications.DataAccess.Entities.ActionStatus.InProgress);
        }

        public void Run()
        {
            // The action is marked in progress before the run message is queued, so
            // ActionIsRunning reports true as soon as the request is sent.
            UnitOfWork.ScheduledActionsRepository.MarkInProgress(Entity);

            var message = new ScheduledActionsMessageProvider(Entity).GetRunMessage();
            Manager.AddToQueue(message);
        }

        private Guid GetActionId()
        {
            return ActionId;
        }
        public ScheduledAction GetScheduledAction()
        {
            return Entity;
        }
        

        public override QueueMessage GetDeleteMessage(DeleteMethodType deleteMethod)
        {
            return new ScheduledActionsMessageProvider(Entity).GetDeleteMessage(deleteMethod);
        }

        public override QueueMessage GetInitMessage()
        {
            return new ScheduledActionsMessageProvider(Entity).GetAddMessage();
        }

        protected override ScheduledAction GetEntity()
        {
            return UnitOfWork.ScheduledActionsRepository.GetByID(ActionId);
        }

        /// <summary>
        /// The returned object is the model's Guid, boxed.
        /// </summary>
        protected override object GetModelId(ScheduledActionDTO model)
        {
            return model.Id;
        }

        protected override ScheduledActionDTO CreateFromEntity()
        {
            // The base fills the common fields (title, status, dates and so on), and this override
            // adds the schedule-specific ones.
            var model = base.CreateFromEntity();
            model.Id = Entity.Id;
            model.CronExpression = Entity.CronExpression;
            model.CronHumanText = Entity.CronHumanText;
            model.StartDateTime = Entity.StartDateTime;
            // Ticks are derived from the copied start time, so the two model fields always agree.
            model.StartDateTimeTicks = (model.StartDateTime).Ticks;
            model.TimeZoneId = Entity.TimeZoneId;
            model.Filter = Entity.Filter;
            // The joined text is wrapped in brackets so that ActionsData reads back as a JSON
            // array, the format AddExecutionConfigurations parses.
            model.ActionsData = "[" + CreateExecutingConfigurations(Entity.ExecutingConfigurations) + "]";
            return model;
        }

        /// <summary>
        /// Builds its result from Entity.ExecutingConfigurations rather than from the argument. It
        /// keeps only top-level entries (no ParentActionId), sorts them by Order, and joins their
        /// stored JSON with commas. For example, entries with Order 2 holding {"b":2} and Order 1
        /// holding {"a":1} give {"a":1},{"b":2}.
        /// </summary>
        protected string CreateExecutingConfigurations(List<ScheduledActionExecutingConfigurations> executingConfigurations)
        {
            var parents = Entity.ExecutingConfigurations.Where(x => !x.ParentActionId.HasValue).OrderBy(x => x.Order).ToList();
            return string.Join(",", parents.Select(ea => ea.ActionConfigurationInfo));
        }
        
        protected override ScheduledAction CreateFromModel(ScheduledActionDTO model)
        {
            var action = base.CreateFromModel(model);
            // On replacement this is the fresh Guid set in UpdateFromEntity, so the new action
            // does not reuse the old id.
            action.Id = model.Id;
            action.CronExpression = model.CronExpression;
            action.CronHumanText = model.CronHumanText;
            action.StartDateTime = model.StartDateTime;
            action.TimeZoneId = model.TimeZoneId;
            action.Filter = model.Filter;
            action.ExecutingConfigurations = AddExecutionConfigurations(model);
            return action;
        }

        protected override void SetParentExecuteConfigurationId(ScheduledActionExecutingConfigurations model, int? parent = null)
        {
            model.ParentActionId = parent;
        }

        public override void AddEntity(ScheduledAction entity)
        {
            UnitOfWork.ScheduledActionsRepository.Insert(entity);
            UnitOfWork.Save();
        }

        /// <summary>
        /// Used only on the silent update path, which edits the existing entity in place instead of
        /// replacing it.
        /// </summary>
        protected override void UpdateFromModel(ScheduledActionDTO model)
        {
            base.UpdateFromModel(model);

            Entity.Id = model.Id;
            Entity.TargetListUrl = model.TargetListUrl;
            Entity.CronExpression = model.CronExpression;
            // An empty human-readable cron text keeps the stored one instead of clearing it.
            if (!string.IsNullOrEmpty(model.CronHumanText))
            {
                Entity.CronHumanText = model.CronHumanText;
            }
            Entity.StartDateTime = model.StartDateTime;
            Entity.TimeZoneId = model.TimeZoneId;
            Entity.Filter = model.Filter;

            // ToArray takes a snapshot so that deleting entries does not change the collection
            // being enumerated. The old configurations are then replaced wholesale by ones rebuilt
            // from ActionsData.
            foreach (var oldExecConfig in Entity.ExecutingConfigurations.ToArray())
            {
                UnitOfWork.ScheduledActionExecutingConfigurationsRepository.Delete(oldExecConfig);
            }

            Entity.ExecutingConfigurations = AddExecutionConfigurations(model);
        }

        protected override void UpdateFromEntity(ScheduledActionDTO model)
        {
            base.UpdateFromEntity(model);
            // Runs before CreateFromModel on the replacement path, giving the new action a fresh
            // id while the base keeps the original SolutionId and CreatedDate.
            model.Id = Guid.NewGuid();
        }

        protected override object UpdateModelIdFromEntity(ScheduledActionDTO model, ScheduledAction entity)
        {
            model.Id = entity.Id;
            return entity.Id;
        }

        protected override void UpdateEntity()
        {
            UnitOfWork.ScheduledActionsRepository.Update(Entity);
            UnitOfWork.Save();
        }

        /// <summary>
        /// Moves history log entries from the replaced action's id to the new action's id, so
        /// history follows the replacement.
        /// </summary>
        protected override void UpdateHistory(ScheduledAction oldAction, ScheduledAction newAction)
        {
            Guid oldId = oldAction.Id;
            Guid newId = newAction.Id;

            UnitOfWork.SAHistoryLogsRepository.UpdateScheduledActionId(oldId, newId);
        }

        public override void Reactivate()
        {
            // Reads the site's current time zone through a client context built for this action.
            // The stored TimeZoneId is saved only when it differs, then the base reactivation
            // runs.
            var TimeZone = new TimeZoneProvider(new ClientContextProvider(Entity, true).GetContext()).GetCurrentSPTimeZone();

            if (Entity.TimeZoneId != TimeZone.Id)
            {
                Entity.TimeZoneId = TimeZone.Id;
                UnitOfWork.Save();
            }

            base.Reactivate();
        }

        protected override ScheduledActionExecutingConfigurations CreateExecutionConfiguration(BaseActionData baseAction, string actionInfo, int index, int id)
        {
            var actionExecutionConfiguration = base.CreateExecutionConfiguration(baseAction, actionInfo, index, id);
            // Uses the id fixed at construction, not the id on the model being converted.
            actionExecutionConfiguration.ScheduledActionId = ActionId;
            return actionExecutionConfiguration;
        }

        public override void DeleteEntity()
        {
            // Flags the row with NeedToDelete and updates it rather than removing it from the
            // repository.
            Entity.NeedToDelete = true;
            UnitOfWork.ScheduledActionsRepository.Update(Entity);
            UnitOfWork.Save();
        }
    }
}
