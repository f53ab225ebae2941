/*
 * Defines two action handlers that load calculation configurations by action id and save them
 * back: one for aggregation actions and one for metadata inheritance actions, each tagged with the
 * action type codes it handles.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using System;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

[ActionTypes(new ActionType[] { (ActionType)110, (ActionType)210, (ActionType)271, (ActionType)310, (ActionType)410 })]
internal sealed class AggregationCalculation : NotificationHandler<CalculationBase>
{

    public AggregationCalculation() : base()
    {

    }

    // Convert.ToInt32 throws FormatException for a non-numeric id and turns null into 0.
    public override CalculationBase Retrieve(UnitOfWork unitOfWork, string actionId)
    {
        return unitOfWork.AggregationActionsRepository.GetAggregationByActionId(Convert.ToInt32(actionId));
    }

    // The as cast gives null when the configuration is not an Aggregation, and that null is what
    // Update receives.
    protected override void Save(UnitOfWork unitOfWork, CalculationBase metadata)
    {
        unitOfWork.AggregationRepository.Update(metadata as Aggregation);
    }
}

[ActionTypes(new ActionType[] { (ActionType)120, (ActionType)220, (ActionType)272, (ActionType)320, (ActionType)420, (ActionType)421 })]
internal sealed class MetadataActionCalculation : NotificationHandler<CalculationBase>
{
    public MetadataActionCalculation() : base()
    {

    }

    public override CalculationBase Retrieve(UnitOfWork unitOfWork, string actionId)
    {
        return unitOfWork.MetadataActionsRepository.GetMetadataByActionId(Convert.ToInt32(actionId));
    }

    protected override void Save(UnitOfWork unitOfWork, CalculationBase metadata)
    {
        unitOfWork.MetadataInheritanceRepository.Update(metadata as MetadataInheritance);
    }
}
