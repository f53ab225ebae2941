/*
 * Manages triggered action configurations. It maps between the TriggeredAction entity and its DTO,
 * stores actions through the triggered-actions repository, and replaces the child executing
 * configurations on every update. For the TriggeringAction trigger it also keeps the API key in
 * DataJSON. Loop verification and the init and delete queue messages are built from the same
 * mappings.
 */
#region Namespaces

using Newtonsoft.Json;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.BA;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.Exceptions;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using zenririx.SPNotifications.API.Configuration.TriggeringConfigurations;
using zenririx.SPNotifications.API.LoopVerification;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Extensions;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace zenririx.SPNotifications.API.Configuration.TriggeringConfigurations
{
  internal class TriggeredActionsConfigurationManager : TriggeringActionsConfigurationManager<TriggeredAction, TriggeredActionDTO, TriggeredActionExecutingConfigurations>
  {
    /// <summary>
    /// Key that GetEntity reads by; it is also stamped on each executing configuration this manager
    /// creates.
    /// </summary>
    private int ActionId { get; set; }

    public TriggeredActionsConfigurationManager(int actionId,
      UnitOfWork unitOfWork, QueueMessageSender manager
    ) : base(unitOfWork, manager)
    {
      ActionId = actionId;
    }

    /// <summary>
    /// ActionId comes from the given action, so GetEntity reloads that same row.
    /// </summary>
    public TriggeredActionsConfigurationManager(TriggeredAction action,
      UnitOfWork unitOfWork, QueueMessageSender manager
    ) : base(action, unitOfWork, manager)
    {
      ActionId = action.Id;
    }

    private int GetActionId()
    {
      return ActionId;
    }

    #region Init and Delete

    public override QueueMessage GetInitMessage()
    {
      return new TriggeredActionsMessageProvider(Entity).GetInitMessage();
    }

    public override QueueMessage GetDeleteMessage(DeleteMethodType deleteMethod)
    {
      return new TriggeredActionsMessageProvider(Entity).GetDeleteMessage(deleteMethod);
    }

    protected override TriggeredAction GetEntity()
    {
      return UnitOfWork.TriggeredActionsRepository.GetByID(ActionId);
    }

    protected override object GetModelId(TriggeredActionDTO model)
    {
      return model.Id;
    }

    #endregion

    #region Mappings

    protected override TriggeredActionDTO CreateFromEntity()
    {
      TriggeredActionDTO result = base.CreateFromEntity();

      result.CustomerIdentifier = Entity.CustomerIdentifier;
      result.ReferenceId = Entity.ReferenceId;

      result.Id = Entity.Id;
      result.TargetListId = Entity.TargetListId;
      result.Trigger = Entity.Trigger;

      // Counts user errors stored under the TriggeringAction calculation type for this entity's
      // id.
      result.ErrorsCount = UnitOfWork.UserErrorRepository.Count(CalculationType.TriggeringAction, Entity.Id);

      // Wraps the joined configuration infos in brackets, so an empty list gives "[]".
      result.ActionsData = "[" + CreateExecutingConfigurations(Entity.ExecutingConfigurations) + "]";

      result.StateInfo = InfoModel.FromJson(Entity.Info);

      return result;
    }

    protected string CreateExecutingConfigurations(List<TriggeredActionExecutingConfigurations> executingConfigurations)
    {
      // Reads the current Entity's configurations and keeps only top-level ones (no
      // ParentActionId), sorted by Order. Example: infos "{a}" with Order 2 and "{b}" with Order 1
      // join to "{b},{a}".
      List<TriggeredActionExecutingConfigurations> executingActions = (Entity.ExecutingConfigurations
        .Where(x => x.ParentActionId == null).Select(x => x)).OrderBy(x => x.Order).ToList();

      return string.Join(",", executingActions.Select(ea => ea.ActionConfigurationInfo));
    }

    protected override TriggeredAction CreateFromModel(TriggeredActionDTO model)
    {
      TriggeredAction result = base.CreateFromModel(model);

      result.ReferenceId = model.ReferenceId;
      result.CustomerIdentifier = model.CustomerIdentifier;

      result.TargetListId = model.TargetListId;
      result.Trigger = model.Trigger;
      result.ExecutingConfigurations = AddExecutionConfigurations(model);

      // Supports the triggering action to use a API Key for security — *NOT* impersonation.
      result.DataJSON = BuildJson(model, Entity?.DataJSON);
      // Entity may be null when creating, so the existing JSON is then null too.
      return result;
    }

    /// <summary>
    /// A null parent marks a top-level configuration, which is what CreateExecutingConfigurations
    /// selects.
    /// </summary>
    protected override void SetParentExecuteConfigurationId(TriggeredActionExecutingConfigurations model, int? parent = null)
    {
      model.ParentActionId = parent;
    }

    #endregion

    /// <summary>
    /// Inserts and commits immediately.
    /// </summary>
    public override void AddEntity(TriggeredAction entity)
    {
      UnitOfWork.TriggeredActionsRepository.Insert(entity);
      UnitOfWork.Save();
    }

    #region Update services

    protected override void UpdateFromEntity(TriggeredActionDTO model)
    {
      base.UpdateFromEntity(model);
      // After the base copy, the stored TargetListId overrides whatever the base put in the DTO.
      model.TargetListId = Entity.TargetListId;
    }

    protected override void UpdateFromModel(TriggeredActionDTO model)
    {
      base.UpdateFromModel(model);

      //Calculations cannot update these properties. Only TA.
      Entity.ReferenceId = model.ReferenceId;
      Entity.CustomerIdentifier = model.CustomerIdentifier;

      Entity.TargetListId = model.TargetListId;
      Entity.Trigger = model.Trigger;
      // ToArray takes a snapshot so that deleting does not change the collection being enumerated.
      // Old children are removed before new ones are built from the model.
      foreach (TriggeredActionExecutingConfigurations ec in Entity.ExecutingConfigurations.ToArray())
      {
        UnitOfWork.TriggeredActionExecutingConfigurationsRepository.Delete(ec);
      }
      Entity.ExecutingConfigurations = AddExecutionConfigurations(model);

      // Supports the triggering action to use a API Key for security — *NOT* impersonation.
      Entity.DataJSON = BuildJson(model, Entity?.DataJSON);
    }

    protected override object UpdateModelIdFromEntity(TriggeredActionDTO model, TriggeredAction entity)
    {
      // Writes the entity's id back into the DTO and returns it as the model id.
      model.Id = entity.Id;
      return entity.Id;
    }

    /// <summary>
    /// Builds an unsaved entity from the model and gets its affected model plus every other
    /// affected model except this id. LoopVerificationManager checks them, and the provider is
    /// disposed afterwards.
    /// </summary>
    public virtual LoopVerificationModel VerifyLoopsForTriggeringActions(TriggeredActionDTO model)
    {
      LoopVerificationModel result = null;
      model.ArgumentNotNull("Wrong Configuration");
      TriggeredAction action = CreateFromModel(model);
      using (var affectedModelsProvider = new AffectedModelsProvider(action, CalculationType.TriggeringAction))
      {
        AffectedModel affectedModel = affectedModelsProvider.GetCurrentAffectedModel();
        dynamic modelsExeptCurrent = affectedModelsProvider.GetAffectedModelsExeptCurrent((dynamic)GetModelId(model));
        result = new LoopVerificationManager(affectedModel, modelsExeptCurrent).Verify();
      }
      return result;
    }

    protected override bool AllowSilentUpdate(TriggeredActionDTO model)
    {
      // Any change to the trigger, target list id or URL, solution or web URL blocks a silent
      // update, as does an entity that is disabled or flagged for deletion.
      return model.Trigger == Entity.Trigger &&
      model.TargetListId == Entity.TargetListId &&
      model.TargetListUrl == Entity.TargetListUrl &&
      model.SolutionId == Entity.SolutionId &&
      model.WebUrl == Entity.WebUrl &&
      !Entity.NeedToDelete &&
      !Entity.Disabled;
    }

    protected override void UpdateEntity()
    {
      UnitOfWork.TriggeredActionsRepository.Update(Entity);
      UnitOfWork.Save();
    }

    protected override void UpdateHistory(TriggeredAction oldAction, TriggeredAction newAction)
    {
      // Repoints history log rows from the old action id to the new one, then commits.
      var oldId = oldAction.Id;
      var newId = newAction.Id;
      UnitOfWork.TAHistoryLogsRepository.UpdateTriggeredActionId(oldId, newId); ;
      UnitOfWork.Save();
    }

    public override void DeleteEntity()
    {
      // Soft delete; unlike the metadata manager, Entity stays set after saving.
      Entity.NeedToDelete = true;
      UnitOfWork.TriggeredActionsRepository.Update(Entity);
      UnitOfWork.Save();
    }

    protected override TriggeredActionExecutingConfigurations CreateExecutionConfiguration(SPApps.Common.ServerActions.Actions.BaseActionData baseAction, string actionInfo, int index, int id)
    {
      TriggeredActionExecutingConfigurations result = base.CreateExecutionConfiguration(baseAction, actionInfo, index, id);

      // With the id constructor this is the id passed in; with the entity constructor it is that
      // entity's Id.
      result.TriggeredActionId = ActionId;

      return result;
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Any other trigger returns null, which clears DataJSON on update. For TriggeringAction, a
    /// non-empty APIKey is serialized into a new model holding only that key. Otherwise the
    /// existing JSON is kept.
    /// </summary>
    private string BuildJson(TriggeredActionDTO model, string existingJson)
    {
      // the DataJson is used only for the Triggering Action type. Return if not Triggering Action type.
      if (model.Trigger != TriggerType.TriggeringAction)
      {
        return null;
      }

      // only for TriggerType = Triggering Action:
      if (!string.IsNullOrEmpty(model.APIKey))
      {
        return new SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.DataJson.TriggeredActionJsonDataModel
        {
          APIKey = model.APIKey,
        }
        .Serialize();
      }
      else
      {
        return existingJson;
      }
    }

    #endregion
  }
}
