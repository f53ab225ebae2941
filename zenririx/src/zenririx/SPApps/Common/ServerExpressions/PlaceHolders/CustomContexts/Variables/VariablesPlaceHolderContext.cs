/*
 * Resolves "[[@Variables.name]]" placeholders to variables held by the action execution context
 * stored in SharedData under ActionsExecutionContextData.Key. Evaluate throws during test
 * evaluation, when that context or its variable storage is missing, or when no name can be read
 * from the key. A name that is not a known variable may end with a dot and an operation marker. In
 * that case the marker is stripped and the variable's value is passed through the matching
 * transformer. The only transformer defined tests for emptiness, and BuildPlaceHolderDefinitions
 * adds no definitions.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.AppData;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerAPI.AppData;
using zenririx.SPApps.Common.ServerExpressions.ActionsStorages;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;
using zenririx.SPApps.Common.ServerUtilities.Async;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Variables
{
    [PlaceHolderContextDefinition("Variables",
        Key = "[[@Variables.",
        KeyStartWith = true,
        Group = PlaceholderGroup.CommonVariablesAndProps,
        AcceleratorsToUseIn = ExpressionAcceleratorType.FieldExpressions | ExpressionAcceleratorType.FormulaExpressions | ExpressionAcceleratorType.CustomBranchingConditionExpression | ExpressionAcceleratorType.CustomExpressionMacros,
        SortOrder = 30
        )]
    public class VariablesPlaceHolderContext : PlaceHolderContext
    {
        /// <summary>
        /// Suffix operations, tried in list order; each pairs a marker written after a dot with a
        /// function applied to the variable's value.
        /// </summary>
        private readonly List<VariableSuffixFormatter> operations;
        

        public VariablesPlaceHolderContext()
        {
            // define operation and its marker.
            // Usefull for example : If ([[@Variables.list_tag_names.?]], "1", "0")
            operations = new List<VariableSuffixFormatter>
            {
                // operation#1 : test on zero empty
                new VariableSuffixFormatter
                {
                    OperationMarker = ExpressionOperations.ZeroOrEmptyTest,
                    TransformerFunc = x =>
                    {
                        // Returns a bool; strings are tested before IEnumerable because a string
                        // is itself enumerable, and whitespace-only strings count as empty.
                        if(x==null)
                        {
                            return true;
                        }
                        else if(x is string strValue)
                        {
                            return string.IsNullOrWhiteSpace(strValue);
                        }
                        else if(x is System.Collections.ICollection unknownCollectionValue)
                        {
                            // ICollection gives its Count without enumerating.
                            return unknownCollectionValue.Count==0;
                        }
                        else if(x is System.Collections.IEnumerable unknownValue)
                        {
                            // enumerable - not possible to get count without iteration - iterate and return empty on first item
                            foreach(object item in unknownValue)
                            {
                                // Only the first item is pulled, so a lazy sequence is never
                                // enumerated fully.
                                return false; // first item - return not empty
                            }
                            return true; // no item found - return IsEmpty=True
                        }
                        else
                        {
                            // Any other object is reported as not empty.
                            return false; // assume some normal value
                        }
                    }
                }
            };
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            // Test evaluation is rejected before any variable lookup.
            if(dataSource.TestEvaluation)
            {
                throw new Exception("Access of Variables is not possible in testing of dynamic field item.");
            }

            // Evaluate throws instead of yielding an empty value when no action execution context
            // is stored.
            if (dataSource.SharedData[ActionsExecutionContextData.Key] == null)
            {
                throw new Exception("Variables are not accessible in this execution context.");
            }

            // Null when the key does not start with CtxVar_Vars, empty when nothing follows the
            // first dot.
            string key = GetVariableName(Key);
            if (string.IsNullOrEmpty(key))
            {
                throw new Exception("Invalid Variable placeholder/expression syntax. Please use Key format: [[@Variables.<varName>|transformer]]. eg. [[@Variables.guid|guid]].");
            }

            IVariableStorage variablesRef = (dataSource.SharedData[ActionsExecutionContextData.Key] as ActionsExecutionContextData)?.Variables;
            if (variablesRef == null) throw new Exception("Variables are not inicialized. Pleas use afterFieldSaving, afterActionExecution, afterEndOfRequest placeholders.");

            // Only the plain name is trimmed; the suffix check below works on the untrimmed key.
            string variableName = key.Trim();

            VariableSuffixFormatter transform = null;
            List<string> variableNames = variablesRef.GetNames();
            // An existing variable name, compared case-insensitively, is used as is even if it
            // ends with a marker; only unknown names are checked for a suffix, e.g. "tags" plus
            // "." plus the ZeroOrEmptyTest marker reads "tags" and returns the test result.
            if(variableNames == null || !variableNames.Contains(variableName, StringComparer.OrdinalIgnoreCase)) 
            { 
                foreach(var varOperation in operations)
                {
                    string operationMarker = "." + varOperation.OperationMarker;
                    if(key.EndsWith(operationMarker, StringComparison.OrdinalIgnoreCase)) // check real variable name first
                    {                    
                        // transform found
                        transform = varOperation;

                        // strip from variable name
                        variableName = key.Substring(0, key.Length - operationMarker.Length).Trim();
                        // The first matching marker wins.
                        break;
                    }
                }
            }
                                        

            // Reads under the possibly stripped name; what happens for an unknown name is up to
            // the storage.
            object value = variablesRef.GetValue(variableName);

            if(transform != null)
            {
                // With a transformer the placeholder yields its result (a bool for the empty test)
                // instead of the raw value.
                Value = transform.TransformerFunc(value);
            }
            else
            {
                Value = value;
            }
        }

        /// <summary>
        /// Returns the text after the first dot with trailing brackets removed, or null for other
        /// keys; the dot index taken from the untrimmed key still fits because TrimEnd only removes
        /// characters at the end.
        /// </summary>
        public static string GetVariableName(string placeholderKey)
        {
            //[[@Variables.xxxxxx]]                                                                 
            if (placeholderKey != null && placeholderKey.IndexOf(CtxVar_Vars) == 0)
            {
                // "[[@Variables.tags.?]]" gives "tags.?" (without the closing brackets).
                return placeholderKey.TrimEnd(']').Substring(placeholderKey.IndexOf(".") + 1);
            }
            else
            {
                return null; // not valid
            }
        }
        /// <summary>
        /// Left empty, so no placeholder definitions are added for this context.
        /// </summary>
        public override void BuildPlaceHolderDefinitions(PlaceholderDefinition definition, PlaceHolderContextData contextData, Dictionary<Type, List<PlaceHolderContextDefinitionAttribute>> allContextAttributes)
        {
            // no graph, the placeholders is only implemented as dynamic static context
        }

        /// <summary>
        /// Pairs a suffix marker with the function that maps the variable's value to the
        /// placeholder value.
        /// </summary>
        private sealed class VariableSuffixFormatter
        {
            public string OperationMarker { get; set; }
            public Func<object, object> TransformerFunc { get; set; }
        }
    }

}
