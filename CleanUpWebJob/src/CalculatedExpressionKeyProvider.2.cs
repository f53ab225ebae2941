/*
 * Ties the CalculatedColumnMultipleSites action type to a SharePointSessionBase over a
 * CalculatedExpression, and hands the base class that expression's TargetListId from
 * GetTargetListId.
 */
using System;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

[ActionTypes(new[] { ActionType.CalculatedColumnMultipleSites })]
internal sealed class CalculatedExpressionKeyProvider : SharePointSessionBase<CalculatedExpression>
{
    public CalculatedExpressionKeyProvider(CalculatedExpression calculatedExpression) : base(calculatedExpression)
    {
    }

    protected override Guid GetTargetListId(CalculatedExpression calculatedExpression)
    {
        return calculatedExpression.TargetListId;
    }
}
