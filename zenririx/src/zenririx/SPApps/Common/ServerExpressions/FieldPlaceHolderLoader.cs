/*
 * Collects the field names referenced by expression code and turns the matching SharePoint fields
 * into field placeholder contexts. PrepareFieldPlaceHolders is called per expression and
 * accumulates names and a dynamic-placeholder flag. LoadFieldPlaceHolders reads that accumulated
 * state, so it should come after every expression has been prepared.
 */
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public class FieldPlaceHolderLoader
    {
        private List<string> fieldPlaceHoldersCodes;
        private FieldsManager fieldsManager;
        private bool isUsedDynamicPlaceholders;

        public FieldPlaceHolderLoader()
        {
            fieldsManager = new FieldsManager();
            fieldPlaceHoldersCodes = new List<string>();
        }

        private bool IsUsedDynamicPlaceholders
        {
            get
            {
                return this.isUsedDynamicPlaceholders;
            }
            set
            {
                this.isUsedDynamicPlaceholders = value;
            }
        }

        private IEnumerable<string> ExtractFields(string expressionCode)
        {
            var expressionCodeFields = new List<string>();

            int fieldsStart = -1;
            int index = expressionCode.IndexOf($"{ PlaceHolderConsts.PlaceHolderStart }");
            // Stopping one character before the end keeps the two-character window below in range;
            // start and end markers are matched as two-character windows.
            while(index != -1 && index < expressionCode.Length - 1)
            {
                string code = expressionCode.Substring(index, 2);
                if(code == PlaceHolderConsts.PlaceHolderStart)
                {
                    index += 2;
                    // A second start marker before an end replaces the open one, so only the last
                    // start before the end is kept; an end marker with no open start is stepped
                    // over.
                    fieldsStart = index;
                }
                else if(code == PlaceHolderConsts.PlaceHolderEnd)
                {
                    index += 2;
                    if(fieldsStart != -1)
                    {
                        expressionCodeFields.Add(expressionCode.Substring(fieldsStart, index - fieldsStart - 2));
                        fieldsStart = -1;
                        // Jumps straight to the next start marker, so text between placeholders is
                        // not scanned; -1 ends the loop.
                        index = expressionCode.IndexOf($"{ PlaceHolderConsts.PlaceHolderStart }", index);
                    }
                }
                else
                {
                    index++;
                }
            }
            return expressionCodeFields;
        }

        public void PrepareFieldPlaceHolders(string expressionCode)
        {
            fieldPlaceHoldersCodes.AddRange(ExtractFields(expressionCode).Where((f)=>!f.StartsWith(PlaceHolderConsts.DynamicPlaceholderPrefix)));
            var index = expressionCode.IndexOf($"{ PlaceHolderConsts.ExpressionPlaceHolderStart }");
            // The flag turns on when either marker appears anywhere in the code, even outside a
            // placeholder, and no call turns it off again.
            if(index >= 0 || expressionCode.IndexOf($"{ PlaceHolderConsts.DynamicPlaceholderPrefix }") >= 0)
            {
                IsUsedDynamicPlaceholders = true;
            }
        }

        public IEnumerable<FieldPlaceHolderContext> LoadFieldPlaceHolders(List<Field> fields, out bool isUsedDynamicPlaceholders)
        {
            isUsedDynamicPlaceholders = IsUsedDynamicPlaceholders;
            var placeHolders = new List<FieldPlaceHolderContext>();
            // PrepareFields first rewrites data connector field types so the info built below
            // reflects them; names are compared exactly with InternalName, and output follows the
            // order of fields.
            fields = fieldsManager.PrepareFields(fields);
            var names = fieldPlaceHoldersCodes.Distinct();
            foreach(var field in fields)
            {
                if(names.Any((s)=>s == field.InternalName))
                {
                    var info = FieldsInfoProvider.CreateFromSPField(field);
                    placeHolders.Add(new FieldPlaceHolderContext(field.InternalName, info));
                }
            }
            return placeHolders;
        }

        public string[] GetAllFieldsFromExpression()
        {
           return fieldPlaceHoldersCodes.Distinct().ToArray();
        }
    }
}
