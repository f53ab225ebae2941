/*
 * Treats a calculated expression as available only when its target column exists on its target
 * list, checked through the base class's Context.
 */
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

internal sealed class CalculatedExpressionValidator : ClientContextHolderBase<CalculatedExpression>
{
    public CalculatedExpressionValidator(CalculatedExpression configuration) : base(configuration)
    {
    }

    public override bool IsAvailable()
    {
        return Context.FieldExists(Configuration.TargetListUrl, Configuration.TargetColumnName);
    }
}
