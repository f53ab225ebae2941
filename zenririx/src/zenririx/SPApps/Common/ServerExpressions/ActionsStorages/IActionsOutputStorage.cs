/*
 * Contract for storing action output schemas, plus values set per action name as a dictionary and
 * read back one property at a time.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.ActionsStorages
{
    public interface IActionsOutputStorage
    {
        List<ActionOutputSchema> getSchemas();
        void addSchema(ActionOutputSchema schema);
        void setValue(string actionName, Dictionary<string, object> values);
        object getValue(string actionName, string property);
    }
}
