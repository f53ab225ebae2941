/*
 * Resolves placeholders written as "[[@Actions.<ActionName>.<Property>]]" to values that earlier
 * actions stored during execution. The attribute ties this context to keys starting with
 * "[[@Actions.". Evaluate first checks the data source, then parses its Key through the static
 * parser into an ActionPlaceHolderKey. It then takes the output storage from the shared data and
 * puts the looked-up value in Value. Callers must place an ActionsExecutionContextData under its
 * key in the shared data before evaluating.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Actions;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerAPI.Actions;
using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Variables
{

    /// <summary>
    /// Holds the two parts parsed from a placeholder key; Property is null when the key names only
    /// an action.
    /// </summary>
    public class ActionPlaceHolderKey
    {
        private string _ActionName;
        public string ActionName { get => _ActionName; set => _ActionName = value; }

        private string _Property;
        public string Property { get => _Property; set => _Property = value; }
    }

    /// <summary>
    /// Because KeyStartWith is true, every key beginning with this prefix maps to this context,
    /// whatever action and property follow.
    /// </summary>
    [PlaceHolderContextDefinition("Actions",
        Key = "[[@Actions.",
        KeyStartWith = true,
        Group = PlaceholderGroup.CommonVariablesAndProps,
        AcceleratorsToUseIn = ExpressionAcceleratorType.FieldExpressions | ExpressionAcceleratorType.FormulaExpressions | ExpressionAcceleratorType.CustomBranchingConditionExpression | ExpressionAcceleratorType.CustomExpressionMacros,
        SortOrder = 20
        )]
    public class ActionsOutputPlaceHolderContext : PlaceHolderContext
    {
        public ActionsOutputPlaceHolderContext() : base()
        {

        }

        /// <summary>
        /// Output is read only outside test evaluation and only when the shared data holds an
        /// actions execution context.
        /// </summary>
        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // The test-evaluation check runs before the shared-data check, so test runs always get
            // this message.
            if (dataSource.TestEvaluation)
            {
                throw new Exception("Access of post processing action output is not possible in testing of dynamic field item.");
            }

            if (dataSource.SharedData[ActionsExecutionContextData.Key] == null)
            {
                throw new Exception("Post processing Actions are not accessible in this execution context. Please use @Actions placeholder/expression only in field actions.");
            }
            ActionPlaceHolderKey actionPlaceholderKey = ParseActionPlaceHolderKey(Key);
            // An empty action name or property is rejected, but a missing property part gives null
            // and passes.
            if (actionPlaceholderKey == null || actionPlaceholderKey.ActionName == string.Empty || actionPlaceholderKey.Property == string.Empty)
            {
                throw new Exception("Invalid post processing Actions placeholder/expression syntax. Please use Key format: [[@Actions.<ActionName>.<OutputPropertyName>]].");
            }

            // The storage is read only after the key is validated, so bad syntax is reported
            // before a missing storage.
            IActionsOutputStorage outputStorage = (dataSource.SharedData[ActionsExecutionContextData.Key] as ActionsExecutionContextData).ActionsOutput;
            if (outputStorage == null)
            {
                throw new Exception($"Post processing Actions' output is not inicialized. Pleas use afterFieldSaving, afterActionExecution, afterEndOfRequest, noFormEnrichFunc placeholders.");
            }


            // An empty property is passed on as null.
            string property = !string.IsNullOrEmpty(actionPlaceholderKey.Property) ? actionPlaceholderKey.Property : null;
            object value = outputStorage.getValue(actionPlaceholderKey.ActionName, property);
            // The result goes back through the Value property; the method itself returns nothing.
            Value = value;
        }

        public static ActionPlaceHolderKey ParseActionPlaceHolderKey(string placeholderKey)
        {
            // expected : "[[@Actions.myActionRec.text]]" or "[[@Actions.getXXXXX.value]]" or simple "[[@Actions.ret]]""                                                                        

            if (placeholderKey != null && placeholderKey.IndexOf(CtxVar_Actions) == 0)
            {
                // TrimEnd drops every trailing ']'. For example, "[[@Actions.myActionRec.text]]"
                // becomes "[[@Actions.myActionRec.text" and splits into "[[@Actions",
                // "myActionRec" and "text", given that it passes the prefix check.
                string[] parts = placeholderKey.TrimEnd(']').Split('.');

                // Two parts mean an action name only, as with "[[@Actions.ret]]". Three parts add
                // a property. Any other count, such as a dotted property name giving four parts,
                // is rejected.
                if (parts.Length == 2 || parts.Length == 3)
                {
                    return new ActionPlaceHolderKey()
                    {
                        ActionName = parts[1],
                        Property = parts.Length == 3 ? parts[2] : null
                    };
                }
                else
                {
                    // A null result makes Evaluate throw its syntax error.
                    return null; // not valid
                }
            }
            else
            {
                return null; // not valid
            }
        }
        /// <summary>
        /// Left empty so no definition graph is built for this context.
        /// </summary>
        public override void BuildPlaceHolderDefinitions(PlaceholderDefinition definition, PlaceHolderContextData contextData, Dictionary<Type, List<PlaceHolderContextDefinitionAttribute>> allContextAttributes)
        {
            // no graph, the placeholders is only implemented as dynamic static context
        }
    }
}
