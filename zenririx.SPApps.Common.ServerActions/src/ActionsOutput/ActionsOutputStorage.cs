/*
 * Keeps the outputs of actions run for one item: a list of output schemas and, for each action
 * name, a dictionary of named output values. Actions write their values with setValue, and
 * expressions read them back by action name and property with getValue.
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;

namespace zenririx.SPApps.Common.ServerActions.ActionsOutput
{
    public class ActionsOutputStorage : IActionsOutputStorage
    {

        private ActionsOutputs _actionsOutput = new ActionsOutputs()
        {
            Schema = new List<ActionOutputSchema>(),
            Values = new Dictionary<string, Dictionary<string, object>>()
        };

        public ActionsOutputStorage()
        {

        }

        public List<ActionOutputSchema> getSchemas()
        {
            return _actionsOutput.Schema;
        }

        public void addSchema(ActionOutputSchema schema)
        {
            _actionsOutput.Schema.Add(schema);
        }

        /// <summary>
        /// A null or empty name is ignored. An existing entry is replaced whole, not merged, so
        /// after setting A to {x:1} and then to {y:2}, reading x of A gives null.
        /// </summary>
        public void setValue(string actionName, Dictionary<string, object> values)
        {
            if (!string.IsNullOrEmpty(actionName))
            {
                Dictionary<string, object> existingValues = null;
                if (!_actionsOutput.Values.TryGetValue(actionName, out existingValues))
                {
                    _actionsOutput.Values.Add(actionName, values);
                }
                else
                {
                    _actionsOutput.Values[actionName] = values;
                }
            }
        }

        /// <summary>
        /// Throws if nothing was stored under the action name. A null property returns the whole
        /// dictionary, and a property the action did not output returns null.
        /// </summary>
        public object getValue(string actionName, string property)
        {
            Dictionary<string, object> actionOutputData = null;
            if (!this._actionsOutput.Values.TryGetValue(actionName, out actionOutputData))
            {
                throw new Exception($"Action named {actionName} not available in action history");
            }

            if (property != null)
            {
                object outputValue = null;
                actionOutputData.TryGetValue(property, out outputValue);
                return outputValue;
            }
            return actionOutputData;
        }

    }
}
