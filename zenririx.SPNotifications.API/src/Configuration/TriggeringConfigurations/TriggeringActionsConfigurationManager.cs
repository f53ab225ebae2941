/*
 * Generic base for managers that keep a triggering action entity in step with its DTO model and
 * send queue messages about it. The entity is loaded lazily through GetEntity and cached; Delete
 * clears the cache, so the next access loads it again. Create builds an entity from the model,
 * inserts it, copies the stored id back into the model, caches it and queues the init message.
 * Update edits in place only when AllowSilentUpdate allows it. Otherwise it inserts a replacement,
 * flags the old one for deletion, queues one ordered delete-then-init message and moves the
 * history across. Subclasses supply storage, id mapping and message building.
 */
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using System.Collections.Generic;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.Common.Queue.QueueMessage;
using zenririx.SPNotifications.Common;
using zenririx.Common.ServiceData.TriggeringActions;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using zenririx.SPApps.Common.ServerActions.Json;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPNotifications.SAWebJob.Providers;

namespace zenririx.SPNotifications.API.Configuration.TriggeringConfigurations
{
    abstract class TriggeringActionsConfigurationManager<TEntity, TModel, TExecutionConfigurationsModel> : ITriggeringActionsConfigurationManager<TEntity, TModel>
        where TEntity : TriggeringActionBase, new()
        where TModel : TriggeringActionDTO, new()
        where TExecutionConfigurationsModel : TriggeringActionExecutingConfigurationsBase, new()
    {

        private TEntity entity;
        protected UnitOfWork UnitOfWork { get; }
        public QueueMessageSender Manager { get; }
        /// <summary>
        /// Loads on first read and caches the result; a null load is not cached, so it is retried
        /// on the next access.
        /// </summary>
        protected TEntity Entity { get { return entity ?? (entity = GetEntity()); } set { entity = value; } }

        public abstract QueueMessage GetDeleteMessage(DeleteMethodType deleteMethod);

        public abstract QueueMessage GetInitMessage();

        protected abstract TEntity GetEntity();

        protected abstract object GetModelId(TModel model);

        public abstract void AddEntity(TEntity entry);

        protected abstract object UpdateModelIdFromEntity(TModel model, TEntity entity);

        protected abstract void UpdateHistory(TEntity oldAction, TEntity newAction);

        protected abstract void UpdateEntity();     

        public abstract void DeleteEntity();

        protected abstract void SetParentExecuteConfigurationId(TExecutionConfigurationsModel model, int? parent = null);

        #region Constructors
        public TriggeringActionsConfigurationManager(UnitOfWork unitOfWork, QueueMessageSender manager)
        {
            UnitOfWork = unitOfWork;
            Manager = manager;
        }
        public TriggeringActionsConfigurationManager(TEntity action, UnitOfWork unitOfWork, QueueMessageSender manager)
        {
            entity = action;
            UnitOfWork = unitOfWork;
            Manager = manager;
        }
        #endregion

        public bool HasConfiguration()
        {
            return (Entity != null);
        }

        public TModel GetModel()
        {
            return CreateFromEntity();
        }

        public virtual void Create(TModel model)
        {
            // The message is the text passed to ArgumentNotNull for a null model.
            model.ArgumentNotNull("Wrong Configuration");

            var newAction = CreateFromModel(model);
            AddEntity(newAction);         
            // Writes the stored id back into the caller's model, so the caller can see the id of
            // the created action.
            UpdateModelIdFromEntity(model, newAction);

            // The new entity must be cached before GetInitMessage, because subclasses build the
            // message from Entity.
            Entity = newAction;

            var message = GetInitMessage();
            if (message != null)
                Manager.AddToQueue(message);
        }

        protected virtual TModel CreateFromEntity()
        {
            TModel model = new TModel();
            model.Title = Entity.Title;
            model.Description = Entity.Description;
            model.SolutionId = Entity.SolutionId;
            model.TenantId = Entity.TenantId;
            model.TargetListUrl = Entity.TargetListUrl;
            model.WebUrl = Entity.WebUrl;
            model.CreatedDate = Entity.CreatedDate;
            model.Status = (int)Entity.Status;
            model.ModifiedDate = Entity.ModifiedDate;
            model.Disabled = Entity.Disabled;
            return model;
        }

        /// <summary>
        /// Status, Disabled and Info are not copied, so a new entity keeps the defaults set by its
        /// constructor.
        /// </summary>
        protected virtual TEntity CreateFromModel(TModel model)
        {
            var entity = new TEntity();
            entity.Title = model.Title;
            entity.Description = model.Description;
            entity.SolutionId = model.SolutionId;
            entity.TenantId = model.TenantId;
            entity.TargetListUrl = model.TargetListUrl;
            entity.WebUrl = model.WebUrl;
            entity.CreatedDate = model.CreatedDate;
            entity.ModifiedDate = model.ModifiedDate;
            return entity;
        }

        /// <summary>
        /// The base class always replaces the action on update; subclasses that override this can
        /// edit in place instead.
        /// </summary>
        protected virtual bool AllowSilentUpdate(TModel model)
        {
            return false;
        }

        public virtual void Update(TModel model)
        {
            model.ArgumentNotNull("Wrong Configuration");

            // A missing action makes Update do nothing; no entity is created.
            if (!HasConfiguration()) return;

            // Copies SolutionId and CreatedDate from the stored entity into the model, so a
            // replacement keeps them.
            UpdateFromEntity(model);
            if (AllowSilentUpdate(model))
            {
                UpdateFromModel(model);
                UpdateEntity();
            }
            else
            {
                var newAction = CreateFromModel(model);
                AddEntity(newAction);
                // The old entity is still cached here, so the delete message and DeleteEntity both
                // act on it.
                var oldAction = Entity;

                // The delete and init messages go out as one sequential message, so removal of the
                // old action is ordered before initialisation of the new one.
                var queue = new SequentialQueueMessage();
                var deleteMessage = GetDeleteMessage(DeleteMethodType.Delete);
                if (deleteMessage != null) queue.Messages.Add(deleteMessage);

                DeleteEntity();
                // The cache is switched to the new entity only after the old one is handled, so
                // the init message describes the replacement.
                Entity = newAction;

                UpdateModelIdFromEntity(model, newAction);

                var initMessage = GetInitMessage();
                if (initMessage != null) queue.Messages.Add(initMessage);

                // The message is queued only if at least one of the two messages was produced.
                if (queue.Messages.Count > 0) Manager.AddToQueue(queue);

                UpdateHistory(oldAction, newAction);
            }
        }

        protected virtual void UpdateFromModel(TModel model)
        {
            Entity.Title = model.Title;
            Entity.Description = model.Description;
            Entity.ModifiedDate = model.ModifiedDate;
            Entity.TargetListUrl = model.TargetListUrl;
        }

        protected virtual void UpdateFromEntity(TModel model) {
            model.SolutionId = Entity.SolutionId;
            model.CreatedDate = Entity.CreatedDate;
        }

        public virtual void Reactivate()
        {
            if (Entity != null)
            {
                // Replaces Info entirely with a serialized model whose Initializing flag is set,
                // discarding any earlier flags.
                Entity.Info = (new zenririx.Common.ServiceData.Calculations.InfoModel() { Initializing = true }).ToJson();
                UpdateEntity();
            }
         
            // The init message is queued even when no entity was found.
            var initMessage = GetInitMessage();
            Manager.AddToQueue(initMessage);
        }

        public virtual void Delete(DeleteMethodType deleteMethod)
        { 
            if (deleteMethod == DeleteMethodType.Disable)
            {
                // Disable returns without queuing anything when there is no configuration.
                this.Disable(true);
            }
            else
            {
                if (!HasConfiguration()) return;

                DeleteEntity();

                Manager.AddToQueue(GetDeleteMessage(deleteMethod));
            }
            // Clears the cache on both branches, so later calls reload by id; the early return
            // above skips this.
            Entity = null;
        }

        public void Disable(bool bSendNotification)
        {
            if (!HasConfiguration()) return;

            // The message is built before the disabling flag is written, so it reflects the
            // entity's earlier state.
            var message = GetDeleteMessage(DeleteMethodType.Disable);
            // The flag is merged into the existing Info text, and bSendNotification is stored with
            // it.
            Entity.Info = zenririx.Common.ServiceData.Calculations.InfoModel.SetDisablingFlag(Entity.Info, bSendNotification);
            UnitOfWork.Save();
            Manager.AddToQueue(message);
        }

        protected List<TExecutionConfigurationsModel> AddExecutionConfigurations(TModel model)
        {
            // A null model yields an empty list, not null.
            var ExecutionConfigurations = new List<TExecutionConfigurationsModel>();

            //add execution configurations
            if (model != null)
            {
                var actionsData = model.ActionsData;
                AddExecutionConfigurationsInternal(actionsData, ExecutionConfigurations);
            }

            return ExecutionConfigurations;
        }

        /// <summary>
        /// Parses ActionsData twice: once as a raw JArray to keep each element's JSON text, and
        /// once into typed actions. The two are walked in step, so the i-th typed action is paired
        /// with the i-th JSON element. A JSON value that is not an array fails the JArray cast.
        /// </summary>
        private void AddExecutionConfigurationsInternal(string actionsData, List<TExecutionConfigurationsModel> eaList)
        {
            var i = 0;
            JArray actions = (JArray)JsonConvert.DeserializeObject(actionsData);
            using (var actionsEnumerator = actions.GetEnumerator())
            {
                var actionsDeserialized = ActionSerializer.DeserializeActionsList(actionsData);
                foreach (var action in actionsDeserialized)
                {
                    // Order starts at 1 and advances even when the paired JSON element is null, so
                    // orders can have gaps.
                    i++;
                    actionsEnumerator.MoveNext();
                    if(actionsEnumerator.Current != null)
                    {
                        var jAction = actionsEnumerator.Current.ToString();
                        var newAction = CreateExecutionConfiguration(action, jAction, i, GenerateExecuteConfigurationId(eaList));
                        eaList.Add(newAction);
                    }              
                }
            }
        }

        /// <summary>
        /// Ids are numbered within one list: empty gives 1, and after ids 1 and 2 the next is 3.
        /// They restart at 1 for each call.
        /// </summary>
        private int GenerateExecuteConfigurationId(List<TExecutionConfigurationsModel> eaList)
        {
            var last = eaList.LastOrDefault();
            if (last != null)
            {
                return last.Id + 1;
            }
            return 1;
        }

        virtual protected TExecutionConfigurationsModel CreateExecutionConfiguration(BaseActionData baseAction, string actionInfo, int index, int id)
        {
            // Stores the action type through SetActionType along with the title, condition, the
            // element's raw JSON and its order.
            var type = baseAction.GetActionType();
            var actionExecutionConfiguration = new TExecutionConfigurationsModel();
            actionExecutionConfiguration.Id = id;
            actionExecutionConfiguration.Title = baseAction.Title;
            actionExecutionConfiguration.Condition = baseAction.Condition;
            actionExecutionConfiguration.ActionConfigurationInfo = actionInfo;
            actionExecutionConfiguration.Order = index;
            actionExecutionConfiguration.SetActionType(type);
            return actionExecutionConfiguration;
        }
    }
}
