/*
 * Holds the outputs of the actions run for one item: a list of output schemas and a map from each
 * action name to that action's property values. setValue ignores a null or empty name, and writing
 * the same name twice keeps only the later values. getValue throws for an action name that was
 * never stored. It returns the whole property map when property is null, and null when the
 * property is missing.
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;

namespace zenririx.SPApps.Common.ServerActions.ActionsOutput
{
    /// <summary>
    /// Layer between the Action Context and the Actions Output
    /// </summary>
    public class ActionsOutputStorage : IActionsOutputStorage
    {
        private ActionsOutputs _actionsOutput = new ActionsOutputs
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
        public void setValue(string actionName, Dictionary<string, object> values)
        {
            if (!string.IsNullOrEmpty(actionName))
            {
                Dictionary<string, object> outputValues = null;

                // The add-or-replace branches give the same result as a single indexer assignment;
                // the last call for a name wins.
                if (!_actionsOutput.Values.TryGetValue(actionName, out outputValues))
                {
                    _actionsOutput.Values.Add(actionName, values);
                }
                else
                {
                    _actionsOutput.Values[actionName] = values;
                }
            }
        }

        public object getValue(string actionName, string property)
        {
            Dictionary<string, object> outputValues = null;

            if (!_actionsOutput.Values.TryGetValue(actionName, out outputValues))
            {
                throw new System.Exception($"Could not found a value for action output for: {actionName}");
            }
            else
            {
                // A null property asks for the whole value dictionary of the action rather than
                // one entry.
                if (property == null)
                    return outputValues;


                object value = null;
                // A missing property leaves value null instead of throwing, unlike a missing
                // action name above.
                outputValues.TryGetValue(property, out value);
                return value;


            }
        }


    }


}
