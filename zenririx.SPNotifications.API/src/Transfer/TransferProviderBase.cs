/*
 * Synchronises the stored configuration rows of one entity type for a solution and web URL with a
 * transfer payload, and queues the follow-up messages those changes need. ProvisionConfigurations
 * keeps only the payload items of type TModel and hands them to ProvisionEntities.
 * ProvisionEntities pairs them with the stored rows through the subclass's IsMathed matcher, sorts
 * each pair into delete, add, skip, recreate, update or ignore, and then applies the groups in
 * that order. Delete and init messages are collected into one sequential message per target list,
 * and all of them are sent at the end through the queue sender created in the constructor. The
 * other public members clear, delete, initialise, restore, list or re-home stored rows, and
 * CopyProperties converts between models and entities by reflection.
 */
using Newtonsoft.Json;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.BA.SiteTransfer;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.PartnerPortal.Shared.ServerUtilities.Mappings;
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPNotifications.DataAccess.Repositories.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Transactions;

namespace zenririx.SPNotifications.API.Transfer
{
    /// <summary>
    /// TEntity and TModel need parameterless constructors because CreateFromModel and
    /// CreateFromEntity build instances with new() before filling them by reflection.
    /// </summary>
    internal abstract class TransferProviderBase<TEntity, TModel> : ITransferProvider
        where TEntity : class, IRetrievableConfiguration, ITargetableConfiguration, new()
        where TModel : BaseTransferModel, new()
    {
        /// <summary>
        /// Supplies the per-entity manager that builds init and delete messages and performs
        /// deletes; it is fetched again for every entity rather than cached.
        /// </summary>
        protected abstract IBaseConfigurationManager GetConfigurationManager(TEntity entity, UnitOfWork unitOfWork);
        /// <summary>
        /// Called anew in each method with the caller's unit of work, so every query, insert and
        /// update in a call goes through that same unit of work.
        /// </summary>
        protected abstract RetrieveConfigurationBaseRepository<TEntity> GetRepository(UnitOfWork unitOfWork);

        /// <summary>
        /// Passed to Mapper.Map as the rule that decides whether an incoming model and a stored
        /// entity are the same configuration.
        /// </summary>
        protected abstract bool IsMathed(TModel model, TEntity entity);

        protected TransferProviderBase() : base()
        {
            // The constructor calls the virtual CreateQueueManager, so an override runs before any
            // derived constructor body and cannot rely on fields that body sets.
            Manager = CreateQueueManager();
        }

        protected QueueMessageSender Manager { get; private set; }

        /// <summary>
        /// Override point for supplying a different sender; the base returns a new
        /// QueueMessageSender.
        /// </summary>
        protected virtual QueueMessageSender CreateQueueManager()
        {
            return new QueueMessageSender();
        }

        private IEnumerable<TModel> GetTransferModels(UnitOfWork unitOfWork, Guid solutionId, string webUrl)
        {
            // ToList runs the repository query and the conversion at once, so callers get a
            // finished list rather than a deferred query over the unit of work.
            return GetRepository(unitOfWork).GetBySolutionIdAndWebUrl(solutionId, webUrl).Select(CreateFromEntity).ToList();
        }

        /// <summary>
        /// Builds the model by copying every same-named public property from the entity, as
        /// described at CopyProperties.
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

        /// <summary>
        /// ToList&lt;BaseTransferModel&gt; upcasts the typed models so providers of different
        /// entity types can return one common list type.
        /// </summary>
        public virtual List<BaseTransferModel> GetTransfers(UnitOfWork unitOfWork, TransferContainerModel container)
        {
            return GetTransferModels(unitOfWork, container.SolutionId, container.WebUrl).ToList<BaseTransferModel>();
        }

        /// <summary>
        /// Logs the start, provisions, and on any exception logs the full exception text with the
        /// same context and rethrows with throw, which keeps the original stack trace.
        /// </summary>
        public void ProvisionConfigurations(List<BaseTransferModel> transfers, TransferContainerModel container, UnitOfWork unitOfWork) // container is immutable
        {
            TelemetryLogger.TrackEvent("Starting transfer configuration", new TelemetryInfo()
            {
                Properties =
                    {
                        {"SolutionId", container.SolutionId.ToString()},
                        {"WebUrl", container.WebUrl},
                        {"TransferType", GetType().Name}
                    }
            });

            try
            {
                // OfType drops items of other model types and null entries, so a mixed payload can
                // be given to every provider and each one handles only its own models.
                var models = transfers
                                 .OfType<TModel>()
                                 .ToList();

                ProvisionEntities(models, container, unitOfWork);
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex,
                                               new TelemetryInfo()
                                               {
                                                   Properties =
                                                       {
                                                           {"SolutionId", container.SolutionId.ToString()},
                                                           {"WebUrl", container.WebUrl},
                                                           {"TransferType", GetType().Name},
                                                            { "Message", ex.ToString()  } 
                                                       }
                                               });

                throw;
            }
        }

        /// <summary>
        /// Decision table: Removed gives Delete; New gives Add unless the model asks to be ignored;
        /// Exist gives Ignore if the model asks to be ignored, Update if the subclass allows
        /// updates, Skip if the serialized forms match and the stored row may be skipped, and
        /// otherwise Recreate. Any other change type leaves the default Ignore.
        /// </summary>
        protected EModelTransferType GetModelTransferType(MapItem<TModel, TEntity> item)
        {
            EModelTransferType transfer = EModelTransferType.Ignore;

            switch (item.ChangeType)
            {
                case MapItemChangeType.Removed:
                    {
                        transfer = EModelTransferType.Delete;
                        break;
                    }
                case MapItemChangeType.New:
                    {
                        if (item.Model.ShouldBeIgnored())
                        {
                            transfer = EModelTransferType.Ignore;
                        }
                        else
                        {
                            transfer = EModelTransferType.Add;
                        }
                        break;
                    }
                case MapItemChangeType.Exist:
                    {
                        if (item.Model.ShouldBeIgnored())
                        {
                            transfer = EModelTransferType.Ignore;
                        }
                        else if (CanBeUpdatedDuringTransfer(item.Model, item.BaseModel))
                        {
                            transfer = EModelTransferType.Update;
                        }
                        else
                        {
                            // A fresh checker is created for each item, so its serialization cache
                            // lasts only for this one comparison.
                            var shouldWeSkipTransfer = new TransferModelEqualsChecker();
                            // The stored row is turned back into a model so that both sides go
                            // through the same JSON serialization before they are compared.
                            TModel existingModel = CreateFromEntity(item.BaseModel);

                            // Both conditions must hold; for example, identical settings on a row
                            // that is disabled or whose Info reports errors still lead to
                            // Recreate.
                            if (shouldWeSkipTransfer.IsModelsEquals(existingModel, item.Model) && CanBeSkippedDuringTransfer(item.BaseModel))
                            {
                                transfer = EModelTransferType.Skip;
                            }
                            else
                            {
                                transfer = EModelTransferType.Recreate;
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            return transfer;
        }

        /// <summary>
        /// Every pair is classified first and the work is done afterwards in a fixed order:
        /// deletes, then skips, then updates, then inserts. For a recreated item the old row is
        /// therefore removed before the new one is inserted. When the model and the entity share a
        /// target list, the delete message also precedes the init message inside the same sequence.
        /// </summary>
        protected virtual void ProvisionEntities(List<TModel> models, TransferContainerModel container, UnitOfWork unitOfWork)
        {
            var repository = GetRepository(unitOfWork);
            var existingEntities = repository.GetBySolutionIdAndWebUrl(container.SolutionId, container.WebUrl);
            var mapper = new Mapper<TModel, TEntity>(models, existingEntities);
            // Map must run before mapper.Items is read; the loop below relies on the pairs it
            // produces.
            mapper.Map(IsMathed);

            var entitiesToDelete = new List<TEntity>();
            var entitiesToSkip = new List<TEntity>();
            var insertsToInsert = new List<TModel>();
            var itemsToUpdate = new List<MapItem<TModel, TEntity>>();

            foreach (var item in mapper.Items)
            {
                EModelTransferType transferModelType = GetModelTransferType(item);

                switch (transferModelType)
                {
                    case EModelTransferType.Delete:
                        {
                            entitiesToDelete.Add(item.BaseModel);
                            break;
                        }
                    case EModelTransferType.Add:
                        {
                            insertsToInsert.Add(item.Model);
                            break;
                        }
                    case EModelTransferType.Skip:
                        {
                            entitiesToSkip.Add(item.BaseModel);
                            break;
                        }
                    case EModelTransferType.Recreate:
                        {
                            entitiesToDelete.Add(item.BaseModel);
                            insertsToInsert.Add(item.Model);
                            break;
                        }
                    case EModelTransferType.Update:
                        {
                            itemsToUpdate.Add(item);
                            break;
                        }
                    default:
                        {
                            // Any enum value without a case throws here. C# does not evaluate
                            // switch sections in order, so placing default before Ignore does not
                            // change which case matches.
                            throw new NotImplementedException();
                        }
                    case EModelTransferType.Ignore:
                        {
                            // do nothing
                            break;
                        }
                }
            }

            // Deletes and inserts share this bag, so messages for the same target list land in one
            // sequence in the order they are added.
            var mainSequenceMessages = new SequenceMessageBag();
            foreach (var entry in entitiesToDelete)
            {
                string key = GetSequenceMessageGroupKey(entry);
                SequentialQueueMessage mainSequenceMessage = mainSequenceMessages.GetOrCreate(key);
                DeleteEntitySync(entry, unitOfWork, mainSequenceMessage, DeleteMethodType.Delete);
            }

            foreach (var entry in entitiesToSkip)
            {
                // Skipped rows keep their settings; only their deployment context is refreshed and
                // saved.
                OnEntitySkippedDuringTransfer(entry, unitOfWork, container);
            }

            foreach (var entry in itemsToUpdate)
            {
                // The base UpdateEntitySync throws NotImplementedException, so a subclass that
                // returns true from CanBeUpdatedDuringTransfer must also override
                // UpdateEntitySync.
                UpdateEntitySync(entry.BaseModel, entry.Model, unitOfWork, container);
            }

            foreach (var entry in insertsToInsert)
            {
                string key = GetSequenceMessageGroupKey(entry);
                SequentialQueueMessage mainSequenceMessage = mainSequenceMessages.GetOrCreate(key);
                CreateEntitySync(entry, unitOfWork, container, mainSequenceMessage);
            }

            // Messages are sent only after all database steps above have run, so an exception
            // earlier in this method means nothing is queued.
            mainSequenceMessages.EnqueueAll(Manager);
        }

        /// <summary>
        /// Examples: a Disabled row returns false; a row whose Info JSON reports errors returns
        /// false; an entity that does not implement IInitializationStateInfo returns true.
        /// </summary>
        protected virtual bool CanBeSkippedDuringTransfer(TEntity entry)
        {
            bool canBeSkipped = true;

            // Disabled and Disabling configurations shouldn't be skipped during deployments and configuration transfer
            if (IsEntityDisabledOrDisabling(entry))
            {
                canBeSkipped = false;
            }
            // failed during init conditions shouldn't be skipped during deployments and configuration transfer
            else if (!IsEntityInitalizationSuccuss(entry))
            {
                canBeSkipped = false;
            }

            return canBeSkipped;
        }

        protected virtual bool CanBeUpdatedDuringTransfer(TModel newModel, TEntity existingEntry)
        {
            // Returning false by default sends every existing item down the skip-or-recreate path
            // in GetModelTransferType.
            return false;
        }

        protected bool IsEntityDisabledOrDisabling(TEntity entry)
        {
            // The || short-circuits, so Info is parsed only when the row is not already Disabled;
            // entities without IInitializationStateInfo count as neither disabled nor disabling.
            return entry is IInitializationStateInfo && (((IInitializationStateInfo)entry).Disabled || InfoModel.FromJson(((IInitializationStateInfo)entry).Info).Disabling);
        }

        protected bool IsEntityInitalizationSuccuss(TEntity entry)
        {
            // Starts as true, so a null or empty Info, or an entity without
            // IInitializationStateInfo, counts as a successful initialisation.
            bool isEntityInitalizationSuccuss = true;
            if (entry is IInitializationStateInfo)
            {
                string strInfo = ((IInitializationStateInfo)entry).Info;
                if (!string.IsNullOrEmpty(strInfo) && InfoModel.FromJson(strInfo).HasErrors)
                {
                    isEntityInitalizationSuccuss = false;
                }
            }

            return isEntityInitalizationSuccuss;
        }

        protected void SetEntityDeploymentContextType(TEntity entry, TransferContainerModel container)
        {
            // Both the navigation value and PublishDataId are cleared when there is no publish
            // data, so the row does not keep the id of an earlier publish record.
            entry.PublishData = container.PublishData;
            if (null == container.PublishData)
            {
                entry.PublishDataId = null;
            }

            entry.CustomerIdentifier = container.CustomerIdentifier;
            // The enum is stored as its integer value on the entity.
            entry.DeploymentContextType = (int)container.DeploymentContextType;
        }

        /// <summary>
        /// Virtual hook; the base version only refreshes the deployment context and saves, so the
        /// skipped row is still tagged with the current transfer.
        /// </summary>
        protected virtual void OnEntitySkippedDuringTransfer(TEntity entry, UnitOfWork unitOfWork, TransferContainerModel container)
        {
            SetEntityDeploymentContextType(entry, container);
            unitOfWork.Save();
        }

        /// <summary>
        /// Unlike DeleteEntitySync, this path collects no queue messages; everything it does is
        /// left to the manager's Delete with the given method.
        /// </summary>
        protected void DeleteEntities(List<TEntity> entities, UnitOfWork unitOfWork, DeleteMethodType deleteMethod)
        {
            foreach (var entity in entities)
            {
                var configurationManager = GetConfigurationManager(entity, unitOfWork);
                configurationManager.Delete(deleteMethod);
            }
        }

        /// <summary>
        /// The entity is inserted and saved before the manager is asked for its init message, so
        /// the message is built from a persisted row; a null message is simply not added.
        /// </summary>
        protected void CreateEntitySync(TModel model, UnitOfWork unitOfWork, TransferContainerModel container,
                                        zenririx.Common.Queue.QueueMessage.SequentialQueueMessage mainMessage)
        {
            // create configuration and save them to database, the queue messages are returned in a collection
            RetrieveConfigurationBaseRepository<TEntity> repository = GetRepository(unitOfWork);
            TEntity entity = CreateFromModel(model);
            SetEntityDeploymentContextType(entity, container);

            repository.Insert(entity);
            unitOfWork.Save();

            var createMessage = GetConfigurationManager(entity, unitOfWork).GetInitMessage();
            if (null != createMessage)
                mainMessage.Messages.Add(createMessage);
        }

        protected virtual void UpdateEntitySync(TEntity existingEntity, TModel newModel, UnitOfWork unitOfWork,
                                        TransferContainerModel container)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// The delete message is built before DeleteEntity runs, while the row still exists, and is
        /// queued only if the manager returns one.
        /// </summary>
        protected void DeleteEntitySync(TEntity entity, UnitOfWork unitOfWork,
                                        zenririx.Common.Queue.QueueMessage.SequentialQueueMessage mainMessage, DeleteMethodType deleteMethod)
        {
            IBaseConfigurationManager configurationManager = GetConfigurationManager(entity, unitOfWork);
            var deleteMessage = configurationManager.GetDeleteMessage(deleteMethod);
            configurationManager.DeleteEntity();
            if (null != deleteMessage)
                mainMessage.Messages.Add(deleteMessage);
        }

        public void ClearConfigurationsForList(Guid solutionId, string webUrl, string listUrl, UnitOfWork unitOfWork)
        {
            // Removes every configuration targeting the given list with the plain Delete method.
            var entities = GetRepository(unitOfWork).GetBySolutionIdAndListUrl(solutionId, webUrl, listUrl);
            DeleteEntities(entities, unitOfWork, DeleteMethodType.Delete);
        }

        public void ClearConfigurationsForField(Guid solutionId, string webUrl, string listUrl, string fieldName, UnitOfWork unitOfWork)
        {
            // Only entities that implement ITargetFieldContainer and whose TargetColumnName equals
            // fieldName exactly (ordinal, case-sensitive) are kept; the second OfType casts them
            // back to TEntity.
            var entities =
                GetRepository(unitOfWork)
                    .GetBySolutionIdAndListUrl(solutionId, webUrl, listUrl)
                    .OfType<ITargetFieldContainer>()
                    .Where(entity => entity.TargetColumnName == fieldName).OfType<TEntity>().ToList();
            DeleteEntities(entities, unitOfWork, DeleteMethodType.Delete);
        }

        public void ClearConfigurationsForSolution(Guid solutionId, string webUrl, UnitOfWork unitOfWork)
        {
            // Clearing a whole solution uses DeleteAndUninstall, unlike the list and field
            // variants, which use Delete.
            var entities = GetRepository(unitOfWork).GetBySolutionIdAndWebUrl(solutionId, webUrl);
            DeleteEntities(entities, unitOfWork, DeleteMethodType.DeleteAndUninstall);
        }

        /// <summary>
        /// All init messages for the publish record go into a single sequential message rather than
        /// one per target list, and nothing is sent when no entity produced a message.
        /// </summary>
        public void InitConfigurations(PublishData publishData, UnitOfWork unitOfWork)
        {
            var mainMessage = new SequentialQueueMessage();
            var entities = GetRepository(unitOfWork).GetByPublishDataId(publishData.Id);
            foreach (var entity in entities)
            {
                var createMessage = GetConfigurationManager(entity, unitOfWork).GetInitMessage();
                if (null != createMessage)
                    mainMessage.Messages.Add(createMessage);
            }

            // Send queue messages
            if (0 < mainMessage.Messages.Count)
            {
                Manager.AddToQueue(mainMessage);
            }
        }

        public void DeleteConfigurations(PublishData publishData, UnitOfWork unitOfWork)
        {
            // Same per-target-list grouping as ProvisionEntities, so deletes for different lists
            // become separate sequences.
            var entities = GetRepository(unitOfWork).GetByPublishDataId(publishData.Id);

            var mainMessages = new SequenceMessageBag();
            foreach (var entity in entities)
            {
                string key = GetSequenceMessageGroupKey(entity);
                SequentialQueueMessage mainSequenceMessage = mainMessages.GetOrCreate(key);
                DeleteEntitySync(entity, unitOfWork, mainSequenceMessage, DeleteMethodType.Delete);
            }
            mainMessages.EnqueueAll(Manager);
        }

        public void RestoreConfigurations(UnitOfWork unitOfWork, Guid solutionId, string webUrl)
        {
            // The query includes soft-deleted rows; those not marked deleted pass through
            // RestoreEntrySync unchanged.
            var entities = GetRepository(unitOfWork).GetBySolutionIdAndWebUrlIncludeDeleted(solutionId, webUrl);

            if (0 < entities.Count)
            {
                // The scope joins an ambient transaction if one exists and reads with
                // ReadUncommitted isolation.
                var options = new TransactionOptions() { IsolationLevel = IsolationLevel.ReadUncommitted };
                var mainMessage = new SequentialQueueMessage();
                // If anything throws before Complete, the ambient transaction is not committed and
                // nothing is queued.
                using (var scope = new TransactionScope(TransactionScopeOption.Required, options))
                {
                    foreach (var entity in entities)
                    {
                        var createMessage = RestoreEntrySync(entity, unitOfWork);
                        if (null != createMessage)
                            mainMessage.Messages.Add(createMessage);
                    }

                    scope.Complete();
                }

                // Send queue messages once the restored rows are committed
                if (0 < mainMessage.Messages.Count)
                {
                    Manager.AddToQueue(mainMessage);
                }
            }
        }

        /// <summary>
        /// Only rows whose IsDeleted is true are undeleted, saved and given an init message; for
        /// other rows this returns null and changes nothing. The entity is cast with as, so TEntity
        /// is expected to implement ISoftDelete.
        /// </summary>
        protected zenririx.Common.Queue.QueueMessage.QueueMessage RestoreEntrySync(TEntity entity, UnitOfWork unitOfWork)
        {
            zenririx.Common.Queue.QueueMessage.QueueMessage createMessage = null;

            var repository = GetRepository(unitOfWork);
            var softDelete = entity as ISoftDelete;
            if (softDelete.IsDeleted)
            {
                softDelete.IsDeleted = false;
                repository.Update(entity);
                unitOfWork.Save();

                createMessage = GetConfigurationManager(entity, unitOfWork).GetInitMessage();
            }

            return createMessage;
        }

        /// <summary>
        /// Matches public properties by name. A List&lt;T&gt; on both sides is rebuilt element by
        /// element through CopyListGenericProperty and is not assigned directly. Any other value,
        /// including arrays and nested objects, is assigned by reference when the target property
        /// has a setter. Target properties with no same-named source property keep their values.
        /// </summary>
        protected static void CopyProperties(object targetObj, object sourceObj)
        {
            var targetProperties = targetObj.GetType().GetProperties(); //target object's all properties
            var sourceProperties = sourceObj.GetType().GetProperties(); //source object's all properties

            foreach (var targetProperty in targetProperties)
            {
                var sourceProperty =
                    sourceProperties.FirstOrDefault(x => x.Name == targetProperty.Name); //match target to source by name

                if (sourceProperty != null) //match found
                {
                    object sourceValue = sourceProperty.GetValue(sourceObj, null);
                    // This flag, computed from the source property's declared type, decides
                    // whether the direct assignment below is skipped; it is separate from the
                    // runtime IList check used for the deep copy.
                    bool isGenericList = sourceProperty.PropertyType.IsGenericType && sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(List<>);

                    if (sourceValue is IList)
                    {
                        CopyListGenericProperty(targetProperty, sourceProperty, targetObj, (IList)sourceValue);
                    }

                    // don't copy the list, regular property or nested objects.
                    if (!isGenericList && null != targetProperty.SetMethod)
                    {
                        // SetValue throws if the source value cannot be assigned to the target
                        // property's type, and an exception here stops the copy part way through.
                        targetProperty.SetValue(targetObj, sourceValue, null);
                    }
                }
            }
        }

        protected static void CopyListGenericProperty(PropertyInfo targetProperty, PropertyInfo sourceProperty, object targetObj, IList sourceValue)
        {
            // A null or empty source list returns early, so the target keeps whatever list it
            // already had, for example one created by its constructor.
            if (null == sourceValue || 0 >= sourceValue.Count)
                return;

            bool sourceListIsGenericList = sourceProperty.PropertyType.IsGenericType && sourceProperty.PropertyType.GetGenericTypeDefinition() == typeof(List<>);
            bool targetListIsGenericList = targetProperty.PropertyType.IsGenericType && targetProperty.PropertyType.GetGenericTypeDefinition() == typeof(List<>);

            // don't copy the list, regular property or nested objects.
            if (sourceListIsGenericList && targetListIsGenericList && null != targetProperty.SetMethod)
            {
                object newList = Activator.CreateInstance(targetProperty.PropertyType);
                if (newList is IList)
                {
                    IList newListInst = (IList)newList;
                    Type genericType = targetProperty.PropertyType.GetGenericArguments()[0];

                    // copy the concrete list values from model to entity
                    foreach (object concrete in sourceValue)
                    {
                        // Each element is created from the target list's element type, which
                        // therefore needs a parameterless constructor, and filled recursively; a
                        // source list of three items yields three new target instances.
                        object newInst = Activator.CreateInstance(genericType);
                        if (null != newInst)
                        {
                            CopyProperties(newInst, concrete);
                            newListInst.Add(newInst);
                        }
                    }

                    // The new list replaces the target property only when at least one element was
                    // copied.
                    if (0 < newListInst.Count)
                        targetProperty.SetValue(targetObj, newListInst, null);
                }
            }
        }

        private static string GetSequenceMessageGroupKey(TEntity e)
        {
            return BuildSequenceMessageGroupKeyInternal(e);
        }

        /// <summary>
        /// A model that does not implement ITargetableConfiguration becomes null here and falls
        /// through to the shared global key.
        /// </summary>
        private static string GetSequenceMessageGroupKey(TModel m)
        {
            return BuildSequenceMessageGroupKeyInternal(m as ITargetableConfiguration);
        }

        /// <summary>
        /// Groups by target list URL; a null or empty URL, or a null configuration, maps to one
        /// shared global key, so GetOrCreate never receives an empty key.
        /// </summary>
        private static string BuildSequenceMessageGroupKeyInternal(ITargetableConfiguration conf)
        {
            string targetListUrl = conf?.TargetListUrl;
            if (!string.IsNullOrEmpty(targetListUrl))
            {
                return targetListUrl;
            }

            return "__global__";
        }

        #region Inventory and Conversion Methods

        /// <summary>
        /// The Family name is just the table name, not the descriminator.
        /// </summary>
        public string Family
        {
            // Uses the CLR name of TEntity, so the value is the same for every instance of a given
            // provider type.
            get { return typeof(TEntity).Name; }
        }

        public IEnumerable<Guid> GetSolutionIdsForSite(UnitOfWork unitOfWork, Guid tenantId, string webUrl)
        {
            return GetRepository(unitOfWork).GetSolutionIdsForTenantSite(tenantId, webUrl);
        }

        public IDictionary<string, int> GetSiteCountsForTenant(UnitOfWork unitOfWork, Guid tenantId)
        {
            return GetRepository(unitOfWork).GetSiteCountsForTenant(tenantId);
        }

        /// <summary>
        /// Same grouping and ordering as DeleteConfigurations, but for a solution and web URL and
        /// with a delete method chosen by the caller.
        /// </summary>
        public void DeleteConfigurationsForSolution(Guid solutionId, string webUrl, UnitOfWork unitOfWork, DeleteMethodType deleteMethod)
        {
            var entities = GetRepository(unitOfWork).GetBySolutionIdAndWebUrl(solutionId, webUrl);

            // Create a bag of messages, one sequeunce per unique target list
            var mainSequenceMessages = new SequenceMessageBag();
            foreach (var entity in entities)
            {
                SequentialQueueMessage mainSequenceMessage = mainSequenceMessages.GetOrCreate(GetSequenceMessageGroupKey(entity));
                DeleteEntitySync(entity, unitOfWork, mainSequenceMessage, deleteMethod);
            }

            // Send the sequences (respecting their internal order) in parallel
            mainSequenceMessages.EnqueueAll(Manager);
        }

        public List<SiteInventoryItem> GetInventoryForSolution(Guid solutionId, string webUrl, UnitOfWork unitOfWork)
        {
            var items = new List<SiteInventoryItem>();
            var entities = GetRepository(unitOfWork).GetBySolutionIdAndWebUrl(solutionId, webUrl);
            foreach (var entity in entities)
            {
                // Entities without IInitializationStateInfo pass a null Info to
                // InfoModel.FromJson.
                var info = InfoModel.FromJson((entity as IInitializationStateInfo)?.Info);
                var item = new SiteInventoryItem()
                {
                    Family = this.Family,
                    CorrelationKey = this.BuildCorrelationKey(entity),
                    SolutionId = entity.SolutionId,
                    WebUrl = entity.WebUrl,
                    TargetListUrl = entity.TargetListUrl,
                    TargetColumnName = (entity as ITargetFieldContainer)?.TargetColumnName,
                    SourceListUrl = (entity as ISourceListContainer)?.SourceListUrl,
                    Disabled = entity.Disabled,
                    Initializing = info.Initializing,
                    InitializationCompleted = info.InitializationCompleted,
                    Disabling = info.Disabling,
                    HasErrors = info.HasErrors,
                    Error = info.Error,
                    ItemsProcessed = info.ItemsProcessed
                };

                // Gives the caller a way to further enrich the inventory record for an entity (e.g. Action Configurations)
                this.EnrichInventoryItem(entity, item);
                // The item is added after EnrichInventoryItem, so any changes made by a subclass
                // override are included.
                items.Add(item);
            }
            return items;
        }

        public string BuildCorrelationKey(TEntity entity)
        {
            string discriminator = GetIdentityDiscriminator(entity);

            // Produces Family, the solution id in D format (hyphenated digits), the target list
            // URL and the discriminator, separated by pipes; a null list URL or discriminator
            // leaves an empty segment.
            return string.Format("{0}|{1:D}|{2}|{3}",
                this.Family,
                entity.SolutionId,
                entity.TargetListUrl,
                discriminator);
        }

        protected virtual string GetIdentityDiscriminator(TEntity entity)
        {
            // By default rows are told apart by their target column, and the result is null for
            // entities that are not ITargetFieldContainer.
            return (entity as ITargetFieldContainer)?.TargetColumnName;
        }

        protected virtual void EnrichInventoryItem(TEntity entity, SiteInventoryItem item)
        {
            //Do nothing by default...
        }

        /// <summary>
        /// Moves every row from the old solution id to the new one, clearing the deployment context
        /// type and publish data link; each row is saved on its own, so a failure part way through
        /// leaves the earlier rows already moved.
        /// </summary>
        public void ConvertDeploymnetToSolution(UnitOfWork unitOfWork, Guid solutionId, Guid oldSolutionId, string webUrl)
        {
            var repository = GetRepository(unitOfWork);
            var entities = repository.GetBySolutionIdAndWebUrl(oldSolutionId, webUrl).ToList();
            foreach (var entity in entities)
            {
                entity.SolutionId = solutionId;
                entity.DeploymentContextType = null;
                entity.PublishDataId = null;
                repository.Update(entity);
                unitOfWork.Save();
            }
        }
        #endregion

        #region Nested Classes

        private class ModelMapItem
        {
            public TModel OldModel { get; set; }
            public TEntity OldEntity { get; set; }
            public TModel NewModel { get; set; }
        }

        /// <summary>
        /// Treats two models as equal when their JSON forms match after identifier fields are
        /// removed; serialized strings are cached per model within one checker.
        /// </summary>
        private class TransferModelEqualsChecker
        {
            private Dictionary<TModel, string> _jsonByModel = new Dictionary<TModel, string>();

            public bool IsModelsEquals(TModel model1, TModel model2)
            {
                // A null on either side always counts as not equal, which in GetModelTransferType
                // leads to Recreate.
                if (null == model1 || null == model2)
                {
                    return false;
                }

                if (!_jsonByModel.ContainsKey(model1))
                {
                    _jsonByModel[model1] = Serialize(model1);
                }

                if (!_jsonByModel.ContainsKey(model2))
                {
                    _jsonByModel[model2] = Serialize(model2);
                }

                return _jsonByModel[model1] == _jsonByModel[model2];
            }

            private string Serialize(TModel model)
            {
                // replace the ParentActionId, IDs and MigrationReferenceId since they might have a new value on another site even if the two entities are identical
                var jsonString = JsonConvert.SerializeObject(model);
                // Only numeric values are removed. For example {"Id":5,"Name":"a"} becomes
                // {,"Name":"a"}; the stray comma does not matter because both sides go through the
                // same replacements.
                jsonString = Regex.Replace(jsonString, @"""ParentActionId"":[0-9]+", "");
                jsonString = Regex.Replace(jsonString, @"""Id"":[0-9]+", "");
                // The optional trailing comma is removed together with the string value, so the
                // removal leaves no gap.
                jsonString = Regex.Replace(jsonString, @"""MigrationReferenceId"":""[^""]*"",?", "");

                // Ignore migration Id - we can compare this property to false positive
                jsonString = Regex.Replace(jsonString, @"""MigrationHttpTriggerApiKey"":(""[^""]*""|null),?", "");

                return jsonString;
            }
        }

        /// <summary>
        /// Holds one sequential message per group key; keys are compared case-insensitively, so
        /// target list URLs that differ only by case share one sequence.
        /// </summary>
        private class SequenceMessageBag
        {
            private Dictionary<string, SequentialQueueMessage> _messages;

            public SequenceMessageBag()
            {
                _messages = new Dictionary<string, SequentialQueueMessage>(StringComparer.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Returns the same instance for repeated calls with the same key, so messages added
            /// across several calls accumulate in order; a null or empty key throws.
            /// </summary>
            public SequentialQueueMessage GetOrCreate(string key)
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentNullException("key");
                }

                SequentialQueueMessage message;
                if (!_messages.TryGetValue(key, out message))
                {
                    message = new SequentialQueueMessage();
                    _messages[key] = message;
                }

                return message;
            }

            /// <summary>
            /// Enqueues non-empty queue messages to manager and clears the bag.
            /// Each message contains a set of sequenced messages where the internal list needs to maintain its order. Therefore, we create one sequence message foreach distinct list
            /// This should reduce the average execution time for large loads, since the work items are smaller.
            /// </summary>
            /// <param name="manager"></param>
            public void EnqueueAll(QueueMessageSender manager)
            {
                foreach (var message in _messages.Values)
                {
                    if (0 < message.Messages.Count)
                    {
                        manager.AddToQueue(message);
                    }
                }
                // Clearing after sending means a second call on the same bag sends nothing again.
                _messages.Clear(); // after enqueue all messages for actions
            }
        }

        #endregion Nested Classes
    }
}
