/*
 * Generic base for providers that move one kind of stored configuration (TEntity) between the
 * database and transfer models (TModel) for a solution and web URL. GetTransfers reads entities
 * and copies them into models by reflection. ProvisionConfigurations pairs incoming models with
 * existing entities, classifies each pair, and applies deletes first, then skips, updates and
 * creates. Queue messages from deletes and creates are grouped per target list URL, or under one
 * shared key, and sent only after all database work. Subclasses supply the repository, the
 * configuration manager and the matching rule; one queue sender is built in the constructor and
 * used by every operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.Calculations;
using zenririx.PartnerPortal.Shared.ServerUtilities.Mappings;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPNotifications.DataAccess.Repositories;

namespace zenririx.SPNotifications.API.Transfer
{
  using System.Collections;
  using System.Linq;
	using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Transactions;
    using Newtonsoft.Json;

    internal abstract class TransferProviderBase<TEntity, TModel>
      : ITransferProvider
      where TEntity : class, IRetrievableConfiguration, ITargetableConfiguration, new()
      where TModel : BaseTransferModel, new()
  {
    	/// <summary>
    	/// Supplies the per-entity manager that builds init and delete messages and removes the
    	/// entity.
    	/// </summary>
    	protected abstract IBaseConfigurationManager GetConfigurationManager(TEntity entity, UnitOfWork unitOfWork);

        protected abstract RetrieveConfigurationBaseRepository<TEntity> GetRepository(UnitOfWork unitOfWork);

        /// <summary>
        /// Passed to Mapper.Map in ProvisionEntities to decide which incoming model belongs to
        /// which existing entity.
        /// </summary>
        protected abstract bool IsMathed(TModel model, TEntity entity);


        /// <summary>
        /// CreateQueueManager is virtual and is called here, so an override runs before the derived
        /// constructor body and cannot rely on fields that body sets.
        /// </summary>
        protected TransferProviderBase()
    {
      Manager = CreateQueueManager();
    }

    protected QueueMessageSender Manager { get; private set; }

    protected virtual QueueMessageSender CreateQueueManager()
    {
      return new QueueMessageSender();
    }

    private IEnumerable<TModel> GetTransferModels(UnitOfWork unitOfWork, Guid solutionId, string webUrl)
    {
      // ToList makes the copy happen now, while the unit of work is in use, rather than when the
      // result is enumerated later.
      return GetRepository(unitOfWork).GetBySolutionIdAndWebUrl(solutionId, webUrl).Select(CreateFromEntity).ToList();
    }

        /// <summary>
        /// Copies same-named public properties into a new model. GetModelTransferType also uses it
        /// to turn a stored entity into a model for comparison.
        /// </summary>
        protected virtual TModel CreateFromEntity(TEntity entity)
        {
            var model = new TModel();
            CopyProperties(model, entity);

            return model;
        }

        protected virtual TEntity CreateFromModel(TModel model)
        {
            var entity = new TEntity();
            CopyProperties(entity, model);

            return entity;
        }

        #region ITransferProvider

        /// <summary>
        /// Widens to BaseTransferModel so models from several providers can share one list.
        /// </summary>
        public List<BaseTransferModel> GetTransfers(UnitOfWork unitOfWork, TransferContainerModel container)
        {
            IEnumerable<TModel> models = GetTransferModels(unitOfWork, container.SolutionId, container.WebUrl);

            return new List<BaseTransferModel>(models);
        }

        /// <summary>
        /// Adds solution, web URL and provider type to the telemetry. On any failure, the full
        /// exception text is added and logged before the exception is rethrown.
        /// </summary>
        public void ProvisionConfigurations(List<BaseTransferModel> transfers, TransferContainerModel container, UnitOfWork unitOfWork)
        {
            var prop = new TelemetryInfo();
            prop.Properties["SolutionId"] = container.SolutionId.ToString();
            prop.Properties["WebUrl"] = container.WebUrl;
            prop.Properties["TransferType"] = GetType().Name;

            TelemetryLogger.TrackEvent("Starting transfer configuration", prop);

            try
            {
                
                // OfType keeps only this provider's model type, so the same mixed list can be
                // handed to every provider.
                var typedTransfers = transfers.OfType<TModel>().ToList();

                ProvisionEntities(typedTransfers, container, unitOfWork);
            }
            catch (Exception ex)
            {
                prop.Properties["Message"] = ex.ToString();

                TelemetryLogger.TrackException(ex, prop);

                // A bare throw rethrows with the original stack trace.
                throw;
            }
        }

        #endregion

        #region Transfer internals

        /// <summary>
        /// Returnes model transfer type
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected EModelTransferType GetModelTransferType(MapItem<TModel, TEntity> item)
        {
            // Ignore is the result for any ChangeType not handled below.
            var modelTransferType = EModelTransferType.Ignore;
            switch (item.ChangeType)
            {
                case MapItemChangeType.Delete:
                    modelTransferType = EModelTransferType.Delete;
                            break;
                case MapItemChangeType.New:
                    if (item.Model.ShouldBeIgnored())
                    {
                        modelTransferType = EModelTransferType.Ignore;
                    }
                    else
                    {
                        modelTransferType = EModelTransferType.Add;
                    }
                    break;
                // For a matched pair the checks run in a fixed order. An ignored model wins first,
                // then an in-place update if the subclass allows one. Otherwise the stored entity
                // is compared with the incoming model. Example: identical content but the entity's
                // Info reports errors gives Recreate, so the entity is deleted and created again
                // and re-initialized.
                case MapItemChangeType.Exists:
                    if (item.Model.ShouldBeIgnored())
                    {
                        modelTransferType = EModelTransferType.Ignore;
                    }
                    else if (CanBeUpdatedDuringTransfer(item.Model, item.BaseModel))
                    {
                        modelTransferType = EModelTransferType.Update;
                    }
                    else
                    {
                        // A new checker per call means its JSON cache covers only this one
                        // comparison.
                        var transferModelEqualsChecker = new TransferModelEqualsChecker();

                        // Converting the entity to TModel puts both sides in the same JSON shape
                        // before they are compared.
                        var editedModel = CreateFromEntity(item.BaseModel);

                        if (transferModelEqualsChecker.IsModelsEquals(editedModel, item.Model) &&
                            (CanBeSkippedDuringTransfer(item.BaseModel)))
                        {
                            modelTransferType = EModelTransferType.Skip;
                        }
                        else
                        {
                            modelTransferType = EModelTransferType.Recreate;
                        }
                    }
                    break;
            }

            return modelTransferType;
        }

        protected virtual void ProvisionEntities(List<TModel> models, TransferContainerModel container, UnitOfWork unitOfWork)
        {
            List<TEntity> existingEntities = GetRepository(unitOfWork).GetBySolutionIdAndWebUrl(container.SolutionId, container.WebUrl);
            
            var mapper = new Mapper<TModel, TEntity>(models, existingEntities);
            mapper.Map(IsMathed);

            var entitiesToDelete = new List<TEntity>();
            var entitiesToSkip = new List<TEntity>();
            var modelsToCreate = new List<TModel>();
            var modelsToUpdate = new List<MapItem<TModel, TEntity>>();

            // Every item is classified before any change is made, so the decisions all see the
            // initial database state.
            foreach (var item in mapper.Items)
            {
                switch (GetModelTransferType(item))
                {
                    case EModelTransferType.Delete:
                        entitiesToDelete.Add(item.BaseModel);
                        break;
                    case EModelTransferType.Add:
                        modelsToCreate.Add(item.Model);
                        break;
                    case EModelTransferType.Skip:
                        entitiesToSkip.Add(item.BaseModel);
                        break;
                    case EModelTransferType.Recreate:
                        // A recreated entity is queued for deletion, and its model is queued for
                        // creation. Because the delete loop runs before the create loop, the old
                        // row is gone before the new one is inserted.
                        entitiesToDelete.Add(item.BaseModel);
                        modelsToCreate.Add(item.Model);
                        break;
                    case EModelTransferType.Update:
                        modelsToUpdate.Add(item);                        
                        break;
                    case EModelTransferType.Ignore:
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            // One sequential message is kept per group key. Deletes are added before creates, so
            // for a given target list the delete messages come before the init messages in the
            // same sequence.
            var messageBag = new SequenceMessageBag();

            foreach (TEntity entity in entitiesToDelete)
            {
                string groupKey = GetSequenceMessageGroupKey(entity);
                var destinationMessage = messageBag.GetOrCreate(groupKey);

                DeleteEntitySync(entity, unitOfWork, destinationMessage, DeleteMethodType.ClearConfigurationsOnly);
            }

            foreach (TEntity entitySkipped in entitiesToSkip)
            {
                // Skipped entities are not rebuilt, but they still get the current deployment
                // context and are saved.
                OnEntitySkippedDuringTransfer(entitySkipped, unitOfWork, container);
            }


            foreach (MapItem<TModel, TEntity> mapItem in modelsToUpdate)
            {
                // The base UpdateEntitySync throws, and the base CanBeUpdatedDuringTransfer never
                // selects Update. A subclass that enables one must therefore override both.
                UpdateEntitySync(mapItem.BaseModel, mapItem.Model, unitOfWork, container);                
            }

            foreach (TModel model in modelsToCreate)
            {
                string groupKey = GetSequenceMessageGroupKey(model);
                var destinationMessage = messageBag.GetOrCreate(groupKey);

                CreateEntitySync(model, unitOfWork, container, destinationMessage);
            }

            // Messages are sent only after all deletes, updates and creates have been saved.
            messageBag.EnqueueAll(Manager);
        }

        /// <summary>
        /// An existing entity may be skipped only if it is neither disabled nor disabling and its
        /// initialization recorded no errors. Entities without IInitializationStateInfo always pass
        /// both checks.
        /// </summary>
        protected virtual bool CanBeSkippedDuringTransfer(TEntity entry)
        {
            var canBeSkipped = true;

            if (IsEntityDisabledOrDisabling(entry))
            {
                canBeSkipped = false;
            }
            else if (!IsEntityInitalizationSuccuss(entry))
            {
                canBeSkipped = false;
            }

            return canBeSkipped;
        }

        /// <summary>
        /// Returning false sends every matched item to the skip-or-recreate path.
        /// </summary>
        protected virtual bool CanBeUpdatedDuringTransfer(TModel newModel, TEntity existingEntry)
        {
            return false;
        }

        /// <summary>
        /// Only entities implementing IInitializationStateInfo can count as disabled. Because ||
        /// short-circuits, Info is parsed only when Disabled is false.
        /// </summary>
        protected bool IsEntityDisabledOrDisabling(TEntity entry)
        {
            return
                entry is IInitializationStateInfo &&
                (((IInitializationStateInfo)entry).Disabled ||
                 InfoModel.FromJson(((IInitializationStateInfo) entry).Info).Disabling);
        }

        /// <summary>
        /// Returns false only when the entity implements IInitializationStateInfo and has a
        /// non-empty Info whose parsed HasErrors is true. A null or empty Info counts as success.
        /// </summary>
        protected bool IsEntityInitalizationSuccuss(TEntity entry)
        {
            var result = true;
            if (entry is IInitializationStateInfo)
            {
                var sInfo = ((IInitializationStateInfo) entry).Info;

                if (!string.IsNullOrEmpty(sInfo))
                {
                    var info = InfoModel.FromJson(sInfo);

                    if (info.HasErrors)
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        protected void SetEntityDeploymentContextType(TEntity entry, TransferContainerModel container)
        {
            // Stamps the entity with the publish data, customer identifier and deployment context
            // of the transfer container.
            entry.PublishData = container.PublishData;

            if (container.PublishData == null)
            {
                // With no publish data, the stored id is cleared together with the reference.
                entry.PublishDataId = null;
            }

            entry.CustomerIdentifier = container.CustomerIdentifier;

            // The enum is stored as its int value.
            entry.DeploymentContextType = (int)container.DeploymentContextType;
        }

        protected virtual void OnEntitySkippedDuringTransfer(TEntity entry, UnitOfWork unitOfWork, TransferContainerModel container)
        {
            SetEntityDeploymentContextType(entry, container);

            unitOfWork.Save();
        }

        /// <summary>
        /// Deletes right away through each manager's Delete. Unlike DeleteEntitySync, it collects
        /// no queue messages.
        /// </summary>
        protected void DeleteEntities(List<TEntity> entities, UnitOfWork unitOfWork, DeleteMethodType deleteMethod)
        {
            foreach (TEntity entity in entities)
            {
                var manager = GetConfigurationManager(entity, unitOfWork);

                manager.Delete(deleteMethod);
            }
        }

        /// <summary>
        /// The entity is inserted and saved before the manager is asked for an init message, so the
        /// manager works with the persisted entity. A null init message adds nothing to the
        /// sequence.
        /// </summary>
        protected void CreateEntitySync(TModel model, UnitOfWork unitOfWork, TransferContainerModel container,
            SequentialQueueMessage mainMessage)
        {
            var repo = GetRepository(unitOfWork);

            var entity = CreateFromModel(model);

            SetEntityDeploymentContextType(entity, container);

            repo.Insert(entity);

            unitOfWork.Save();

            QueueMessage msg = GetConfigurationManager(entity, unitOfWork).GetInitMessage();

            if (msg != null)
            {
                mainMessage.Messages.Add(msg);
            }
        }

        protected virtual void UpdateEntitySync(TEntity existingEntity, TModel newModel, UnitOfWork unitOfWork, TransferContainerModel container)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The delete message is built while the entity still exists, and only then is the entity
        /// removed. A null message is simply not added.
        /// </summary>
        protected void DeleteEntitySync(TEntity entity, UnitOfWork unitOfWork, SequentialQueueMessage mainMessage,
            DeleteMethodType deleteMethod)
        {
            var manager = GetConfigurationManager(entity, unitOfWork);

            var message = manager.GetDeleteMessage(deleteMethod);

            manager.DeleteEntity();

            if (message != null)
            {
                mainMessage.Messages.Add(message);
            }
        }

        #endregion

        #region ITransferProvider

        /// <summary>
        /// Clears configurations targeting one list but keeps the solution, using
        /// ClearConfigurationsOnly.
        /// </summary>
        public void ClearConfigurationsForList(Guid solutionId, string webUrl, string listUrl, UnitOfWork unitOfWork)
        {
            List<TEntity> entities = GetRepository(unitOfWork).GetBySolutionIdAndListUrl(solutionId, webUrl, listUrl);

            DeleteEntities(entities, unitOfWork, DeleteMethodType.ClearConfigurationsOnly);
        }

        public void ClearConfigurationsForField(Guid solutionId, string webUrl, string listUrl, string fieldName, UnitOfWork unitOfWork)
        {
            // Only entities implementing ITargetFieldContainer can match, and column names are
            // compared case-sensitively with ==. The second OfType casts the survivors back to
            // TEntity.
            var entities =
                GetRepository(unitOfWork).GetBySolutionIdAndListUrl(solutionId, webUrl, listUrl)
                    .OfType<ITargetFieldContainer>()
                    .Where(entity => entity.TargetColumnName == fieldName)
                    .OfType<TEntity>()
                    .ToList();

            DeleteEntities(entities, unitOfWork, DeleteMethodType.ClearConfigurationsOnly);
        }

        public void ClearConfigurationsForSolution(Guid solutionId, string webUrl, UnitOfWork unitOfWork)
        {
            // Unlike the list and field variants, this uses DeleteConfigurationAndSolution.
            var entities = GetRepository(unitOfWork).GetBySolutionIdAndWebUrl(solutionId, webUrl);

          DeleteEntities(entities, unitOfWork, DeleteMethodType.DeleteConfigurationAndSolution);
        }

        /// <summary>
        /// All init messages for the publish data go into a single sequence, not grouped by target
        /// list. Nothing is queued when no manager returns a message.
        /// </summary>
        public void InitConfigurations(PublishData publishData, UnitOfWork unitOfWork)
        {
            var mainMessage = new SequentialQueueMessage();

            foreach (TEntity entity in GetRepository(unitOfWork).GetByPublishDataId(publishData.Id))
            {
                var msg = GetConfigurationManager(entity, unitOfWork).GetInitMessage();

                if (msg != null)
                {
                    mainMessage.Messages.Add(msg);
                }
            }

            if (0 < mainMessage.Messages.Count)
            {
                Manager.AddToQueue(mainMessage);
            }
        }

        public void DeleteConfigurations(PublishData publishData, UnitOfWork unitOfWork)
        {
            var mainMessage = new SequentialQueueMessage();

            List<TEntity> entries = GetRepository(unitOfWork).GetByPublishDataId(publishData.Id);
            var messageBag = new SequenceMessageBag();

            // Groups delete messages per target list in the same way ProvisionEntities does.
            foreach (TEntity entity in entries)
            {
                string groupKey = GetSequenceMessageGroupKey(entity);
                var destinationMessage = messageBag.GetOrCreate(groupKey);

                DeleteEntitySync(entity, unitOfWork, destinationMessage, DeleteMethodType.ClearConfigurationsOnly);
            }

            messageBag.EnqueueAll(Manager);
        }

        /// <remarks>
        /// Restore configuration process consists of three steps:
        /// 1) Restore configuration in DB
        /// 2) Enqueue init messages
        /// 3) Copy templates from Publish data
        /// Note, that enqueue messages for configuration init must occur only when transaction is commited.
        /// This prevents the possiblity when the worker machine picks the message before it is committed,
        /// in this case database has no entity to update.
        /// </remarks>
        public void RestoreConfigurations(UnitOfWork unitOfWork, Guid solutionId, string webUrl)
        {

            // Soft-deleted rows are included, since those are the ones to restore.
            List<TEntity> entries = GetRepository(unitOfWork).GetBySolutionIdAndWebUrlIncludeDeleted(solutionId, webUrl);
		    if (0 < entries.Count)
		    {
		        var transactionOptions = new TransactionOptions
		        {
		            IsolationLevel = IsolationLevel.ReadUncommitted
		        };

                var mainMessage = new SequentialQueueMessage();

                // TransactionScopeOption.Required joins an ambient transaction if one exists, so
                // the restore can take part in a caller's transaction.
                using (var transaction = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    foreach (TEntity entity in entries)
                    {
                        var msg = RestoreEntrySync(entity, unitOfWork);

                        if (msg != null)
                        {
                            mainMessage.Messages.Add(msg);
                        }
                    }

                    // Without Complete, disposing the scope rolls back every restored row.
                    transaction.Complete();
                }

                if (0 < mainMessage.Messages.Count)
                {
                    Manager.AddToQueue(mainMessage);
                }
            }
        }

        /// <summary>
        /// The entity type must implement ISoftDelete, or the cast throws InvalidCastException.
        /// Only rows marked deleted are updated, saved and given an init message; for other rows it
        /// returns null and nothing is queued.
        /// </summary>
        protected QueueMessage RestoreEntrySync(TEntity entity, UnitOfWork unitOfWork)
        {
            QueueMessage result = null;
            var repo = GetRepository(unitOfWork);

            var softDeleteEntity = (ISoftDelete) entity;
            if (softDeleteEntity.IsDeleted)
            {
                softDeleteEntity.IsDeleted = false;
                repo.Update(entity);
                unitOfWork.Save();

                result = GetConfigurationManager(entity, unitOfWork).GetInitMessage();
            }

            return result;
        }

        /// <summary>
        /// Copy object properties from source to target
        /// </summary>
        /// <param name="targetObj"></param>
        /// <param name="sourceObj"></param>
        protected static void CopyProperties(object targetObj, object sourceObj)
        {
            var targetProperties = targetObj.GetType().GetProperties();
            var sourceProperties = sourceObj.GetType().GetProperties();

            foreach (var targetProperty in targetProperties)
            {
                var sp = sourceProperties.FirstOrDefault(x => x.Name == targetProperty.Name);
                if (sp != null)
                {
                    
                    var value = sp.GetValue(sourceObj, null);
                    // Only properties whose generic definition is List<> count here. Arrays and
                    // other IList values are still assigned below by reference.
                    bool isGenericList = sp.PropertyType.IsGenericType && (typeof(List<>).IsAssignableFrom(sp.PropertyType.GetGenericTypeDefinition()));

                    if (value is IList)
                    {
                        CopyListGenericProperty(targetProperty, sp, targetObj, value as IList);
                    }

                    // A null or empty source List<T> is never assigned, so the target keeps its
                    // own value, such as a list created lazily by its getter.
                    if (!isGenericList && targetProperty.SetMethod != null)
                    {
                        targetProperty.SetValue(targetObj, value, null);
                    }
                }
            }
        }

        /// <summary>
        /// Copy list generic property
        /// </summary>
        /// <param name="targetProperty"></param>
        /// <param name="sourceProperty"></param>
        /// <param name="targetObj"></param>
        /// <param name="sourceValue"></param>
        protected static void CopyListGenericProperty(PropertyInfo targetProperty, PropertyInfo sourceProperty, object targetObj, IList sourceValue)
        {
            // Copies only when both sides are List<T>, the source has at least one item and the
            // target has a setter. In every other case the target is left unchanged.
            if (sourceValue != null &&
                0 < sourceValue.Count &&
                sourceProperty.PropertyType.IsGenericType &&
                (typeof(List<>).IsAssignableFrom(sourceProperty.PropertyType.GetGenericTypeDefinition())) &&
                targetProperty.PropertyType.IsGenericType &&
                (typeof(List<>).IsAssignableFrom(targetProperty.PropertyType.GetGenericTypeDefinition())) &&
                targetProperty.SetMethod != null)
            {
                var targetPropertyList = Activator.CreateInstance(targetProperty.PropertyType);
                if (targetPropertyList is IList)
                {
                    var targetValues = (IList) targetPropertyList;
                    var genericType = targetProperty.PropertyType.GetGenericArguments()[0];

                    foreach (var sourceValueItem in sourceValue)
                    {
                        // The element type needs a public parameterless constructor, or
                        // CreateInstance throws MissingMethodException.
                        var sourceValueItemCopy = Activator.CreateInstance(genericType);

                        if (sourceValueItemCopy != null)
                        {
                            // Elements are copied by the same name-matching rule, so nested lists
                            // are copied recursively.
                            CopyProperties(sourceValueItemCopy, sourceValueItem);
                            targetValues.Add(sourceValueItemCopy);
                        }
                    }

                    if (0 < targetValues.Count)
                    {
                        targetProperty.SetValue(targetObj, targetValues, null);
                    }
                }
            }
        }

        /// <summary>
        /// Moves every configuration from the old solution id to the new one and clears the
        /// deployment context and publish data id, saving after each entry.
        /// </summary>
        public void ConvertDeploymnetToSolution(UnitOfWork unitOfWork, Guid solutionId, Guid oldSolutionId, string webUrl)
        {
            var repo = GetRepository(unitOfWork);
            //Select all configurations for deplyment
            var entries = repo.GetBySolutionIdAndWebUrl(oldSolutionId, webUrl);
            foreach (var entry in entries)
            {
                // Set new solutionId. 
                entry.SolutionId = solutionId;
                // Reset deployment info.
                entry.DeploymentContextType = null;
                entry.PublishDataId = null;
                repo.Update(entry);
                unitOfWork.Save();
            }
        }

        #endregion

      private static string GetSequenceMessageGroupKey(TEntity e) 
      {
        return BuildSequenceMessageGroupKeyInternal(e);
      }

      private static string GetSequenceMessageGroupKey(TModel m)
      {
        // A model that does not implement ITargetableConfiguration becomes null here and ends up
        // under the global key.
        return BuildSequenceMessageGroupKeyInternal(m as ITargetableConfiguration);
      }

      /// <summary>
      /// An empty or null TargetListUrl means the configuration is tied to no list, so all such
      /// configurations share the one "__global__" sequence.
      /// </summary>
      private static string BuildSequenceMessageGroupKeyInternal(ITargetableConfiguration conf) 
      {
        string targetListUrl = conf?.TargetListUrl;
        bool isWorkflow = string.IsNullOrEmpty(targetListUrl);

        if (!isWorkflow)
        {
            return targetListUrl;
        }

        return "__global__";
      }

      private class ModelMapItem 
      {
        public TModel OldModel { get; set; }
            public TEntity OldEntity { get; set; }
        public TModel NewModel { get; set; }
      }

      /// <summary>
      /// Compares models by their JSON after the id fields are removed, caching each instance's
      /// JSON. Two nulls compare as not equal.
      /// </summary>
      private class TransferModelEqualsChecker  
      {    
        private Dictionary<TModel, string> _jsonByModel = new Dictionary<TModel, string>();

        public bool IsModelsEquals(TModel model1, TModel model2)
        {
          if (model1 == null || model2 == null) {
            return false;
          }    
              
          if (!this._jsonByModel.ContainsKey(model1))
          {
            this._jsonByModel[model1] = Serialize(model1);
          }

          if (!this._jsonByModel.ContainsKey(model2))
          {
            this._jsonByModel[model2] = Serialize(model2);
          }

          return this._jsonByModel[model1] == this._jsonByModel[model2];
        }

        /// <summary>
        /// Removes numeric "Id" and "ParentActionId" pairs at every nesting level. Example:
        /// {"Id":5,"Title":"A"} becomes {,"Title":"A"}; both sides are stripped the same way, so
        /// the comparison holds. Null values are left in place.
        /// </summary>
        private string Serialize(TModel model)
        {
          // ID can be reassigned to different entity, so it can be ignored.
          // ParentActionId can change due to transfer process
          return
              Regex.Replace(
                  Regex.Replace(JsonConvert.SerializeObject(model), "\"ParentActionId\":[0-9]+", ""),
                  "\"Id\":[0-9]+", "");
        }
      }

    
        /// <summary>
        /// Keeps one sequential message per group key, so messages for the same target list are
        /// processed in order.
        /// </summary>
        private class SequenceMessageBag
        {

            public SequenceMessageBag()
            {
                // Keys are compared ignoring case, so "/Lists/A" and "/lists/a" share one
                // sequence.
                _messages = new Dictionary<string, SequentialQueueMessage>(StringComparer.OrdinalIgnoreCase);
            }

            public SequentialQueueMessage GetOrCreate(string key)
            {
                // Group keys built in this class are never empty, because a missing URL becomes
                // "__global__".
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentNullException(nameof(key));
                }

                SequentialQueueMessage result;
                if (!_messages.TryGetValue(key, out result))
                {
                    result = new SequentialQueueMessage();
                    _messages[key] = result;
                }

                return result;
            }

            public void EnqueueAll(QueueMessageSender manager)
            {
                foreach (var message in _messages.Values)
                {
                    if (0 < message.Messages.Count)
                    {
                        manager.AddToQueue(message);
                    }
                }
                
                // Clearing means a second call sends nothing again.
                _messages.Clear();
            }

            private Dictionary<string, SequentialQueueMessage> _messages;
        }
    }
}
