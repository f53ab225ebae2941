using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    /// <summary>
    /// Supplies the field values an expression is evaluated on, and the values they are compared
    /// with (the earlier version), keyed by field internal name.
    /// </summary>
    public interface IEvaluationFieldValuesProvider
    {
        Dictionary<string, object> GetFieldValues();

        Dictionary<string, object> GetOriginalFieldValues(Dictionary<string, object> fieldValues);
    }
}
