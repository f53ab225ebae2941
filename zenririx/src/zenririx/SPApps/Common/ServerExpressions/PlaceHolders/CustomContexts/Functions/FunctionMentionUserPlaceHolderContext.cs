/*
 * Evaluates the Mention function placeholder. The base class turns the text inside the parentheses
 * into an argument array; this class requires exactly one argument, gathers the users it holds and
 * joins them into one string. A user can arrive as a RawUserData object, as a plain string taken
 * as an e-mail address, or inside nested arrays, which are flattened recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.CSOM.Normalizers.FieldValues;
using zenririx.SPApps.Common.ServerUtilities.Extensions;
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions
{
    /// <summary>
    /// [[@Functions.Mention('people picker field with one or many users')]]
    /// </summary>
    [PlaceHolderContextDefinition("Mention('people picker field with one or many users')",
        Key = "[[@Functions.Mention('people picker field with one or many users')]]",
        ParentContext = typeof(FunctionsPlaceHolderContext),
        AcceleratorsToUseIn = ExpressionAcceleratorType.EmailAndListButton, ActionTypes = "SEND_MESSAGE")]
    public class FunctionMentionUserPlaceHolderContext : FunctionV2PlaceHolderContext
    {
        public FunctionMentionUserPlaceHolderContext() { }

        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            string result = string.Empty;

            // Any other argument count, including zero, throws an exception naming the key.
            if (evaluatedArguments.Length != 1)
            {
                throw new Exception($"Invalid function {this.Key} call.");
            }

            var users = this.CollectUsers(evaluatedArguments);

            // Each user is rendered with DebugToString and joined with a comma and a space. With
            // no users collected, the result is an empty string.
            result = string.Join(", ", users.Select(x => x.DebugToString()));

            return result;
        }

        private List<RawUserData> CollectUsers(object[] args)
        {
            var result = new List<RawUserData>();

            foreach (var arg in args)
            {
                if (arg is RawUserData)
                {
                    result.Add((RawUserData)arg);
                }
                else if (arg is string)
                {
                    result.Add(new RawUserData()
                    {
                        Email = (string)arg
                    });
                }
                else if (arg is object[])
                {
                    result.AddRange(this.CollectUsers((object[])arg));
                }
            }

            return result;
        }
    }
}
