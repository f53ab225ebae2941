/*
 * Closes a Loop block by turning the body collected since the matching Loop tag into one Loop
 * placeholder expression. Process parses the configuration text that the Loop tag stored and
 * builds one object member per body value. It then writes the expression into the Loop tag's entry
 * in the enclosing scope, replacing the child list held there. GetScope pops that enclosing scope
 * off the stack shared by all processors, so the builder continues in it. Process must run first,
 * because it reads the top of the stack that GetScope removes.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Loop
{
    public class EndLoopTagProcessor : BaseTagsProcessor
    {
        #region [Properties]

        /// <summary>
        /// These configuration keys are looked up in the Loop tag's text as "Key:". List is not
        /// searched for; it is taken as the text before the first key found.
        /// </summary>
        protected string ViewConfigurationName = "ViewName";
        protected string CamlQueryConfigurationName = "Query";
        protected string RowLimitConfigurationName = "LabelDdsWithEmployees";
        protected string FilterLookupFieldConfigurationName = "FilterLookupField";
        protected string ListConfigurationProperty = "List";

        #endregion [Properties]

        #region [Ctor]
        public EndLoopTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.EndLoop, globalScope) { }

        #endregion [Ctor]

        #region [Methods]
        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {

            // Both values are seeded into the body scope by LoopTagProcessor. A scope without the
            // nesting name skips the rebuild and yields an end placeholder for a null name.
            string loopTegName = currentScope.Where(d => d.Key == TagPlaceholders.NestingTagName).Select(d => d.Value).FirstOrDefault()?.ToString();
            string configuration = currentScope.Where(d => d.Key == ForTemplatePlaceholders.TagConfiguration).Select(d => d.Value).FirstOrDefault()?.ToString();
            if (!string.IsNullOrEmpty(loopTegName))
            {
                // The top of the stack is the scope holding the Loop tag's entry, pushed when the
                // loop opened.
                List<ScopeData> loopScope = this.GlobalScope[this.GlobalScope.Count - 1];
                List<string> loopExpessions = new List<string>() { ViewConfigurationName, CamlQueryConfigurationName, RowLimitConfigurationName, FilterLookupFieldConfigurationName };
                Dictionary<string, object> configurationDictionary = this.ParseTagConfiguration(configuration, loopExpessions);

                List<string> expressions = new List<string>();
                foreach (ScopeData scopeData in currentScope)
                {
                    // Nested If blocks have already copied their values into this body and left
                    // their condition under the If's name, so they arrive here as ordinary
                    // entries.
                    if (scopeData.Key != TagPlaceholders.NestingTagName && scopeData.Key != ForTemplatePlaceholders.TagConfiguration)
                    {
                        // By default a body value becomes the member "key": value of the item's object.
                        string objectAsExpression = $@"""{scopeData.Key}"": {scopeData.Value}";
                        string @object = StringEnum.GetStringValue(SupportedTags.Loop);
                        string linkObject = StringEnum.GetStringValue(SupportedTags.Link);
                        string imageObject = StringEnum.GetStringValue(SupportedTags.Image);
                        string htmlObject = StringEnum.GetStringValue(SupportedTags.Html);
                        // Nested loops, links, images and HTML fragments hold full expressions, so
                        // they are emitted as "key": with their value wrapped in delimiters.
                        if (scopeData.Key.StartsWith(@object, System.StringComparison.OrdinalIgnoreCase) || scopeData.Key.StartsWith(linkObject, System.StringComparison.OrdinalIgnoreCase) || scopeData.Key.StartsWith(imageObject, System.StringComparison.OrdinalIgnoreCase) || scopeData.Key.StartsWith(htmlObject, System.StringComparison.OrdinalIgnoreCase))
                        {
                            objectAsExpression = string.Format(@"""{0}"": {1}{2}{3}", new object[]
                            {
                                scopeData.Key,
                                Delimiters.StartDelimiter,
                                scopeData.Value,
                                Delimiters.EndDelimiter
                            });
                        }
                        expressions.Add(objectAsExpression);
                    }
                }

                // Keys absent from the configuration hold string.Empty and are emitted as ''. List
                // is always present, because ParseTagConfiguration adds it in both of its
                // branches.
                configurationDictionary.TryGetValue(ListConfigurationProperty, out object list);
                configurationDictionary.TryGetValue(CamlQueryConfigurationName, out object camlQuery);
                configurationDictionary.TryGetValue(ViewConfigurationName, out object view);
                configurationDictionary.TryGetValue(RowLimitConfigurationName, out object rowLimit);
                configurationDictionary.TryGetValue(FilterLookupFieldConfigurationName, out object filterLookupField);
                // The result has the shape "={[[@Loop('list', REPEAT_START('=({body})')REPEAT_END,
                // 'query', 'view', 'limit', 'lookup')]]}": the Loop placeholder evaluates the body,
                // an object of the tags' values, once per item; the delimiters come from Delimiters.
                string value = string.Format(@"={0}[[@Loop('{1}', {2}('=({{{3}}})'){4}, '{5}', '{6}', '{7}', '{8}')]]{9}", new object[]
                {
                    Delimiters.StartDelimiter,
                    list.ToString().Trim(),
                    LoopPlaceholderContext.SB_REPEAT_START,
                    string.Join(", ", expressions.ToArray()),
                    LoopPlaceholderContext.SB_REPEAT_END,
                    camlQuery,
                    view,
                    rowLimit,
                    filterLookupField,
                    Delimiters.EndDelimiter
                });

                // Setting Value swaps the child list for the finished string, so the enclosing
                // scope now holds one expression for the whole loop. For an outer loop, this key
                // then matches the Loop prefix and is wrapped in delimiters.
                ScopeData loopTagData = loopScope.Where(d => d.Key == loopTegName).FirstOrDefault();
                if (loopTagData != null)
                {
                    loopTagData.Value = value;
                }

            }
            // Uses the Loop tag's name so the start and end placeholders match.
            return this.GetPlaceholder(Delimiters.TagEndDelimiter, loopTegName);
        }


        public override List<ScopeData> GetScope(string tagScopeName, List<ScopeData> scope)
        {
            if (this.GlobalScope.Count > 0)
            {
                List<ScopeData> parentScope = this.GlobalScope[this.GlobalScope.Count - 1];
                this.GlobalScope.RemoveAt(this.GlobalScope.Count - 1);
                return parentScope;
            }
            // With an empty stack, later tags go into a fresh list outside the builder's data
            // structure.
            return new List<ScopeData>();
        }

        public override bool CanProcess(string tag)
        {
            string tagName = StringEnum.GetStringValue(this.Name);
            return tag.StartsWith(tagName);
        }

        #region [IParseTagConfigurationMethods]

        /// <summary>
        /// Finds where each key occurs as "Key:", orders the found keys by position, and takes the
        /// List value from the text before the earliest key. It then reads each key's value. For
        /// example, "Tasks Query:abc) ViewName:All)" gives List "Tasks ", Query "abc" and ViewName
        /// "All". When no key is found, the whole text becomes the List. Every requested key is
        /// present in the result, holding an empty string when not found.
        /// </summary>
        protected Dictionary<string, object> ParseTagConfiguration(string infoStr, List<string> loopProperties)
        {
            List<string> orderList = new List<string>();
            Dictionary<string, object> result = new Dictionary<string, object>();
            orderList = new List<string>();
            Dictionary<string, int> indexDictionary = new Dictionary<string, int>();
            foreach (string propertyName in loopProperties)
            {
                result.Add(propertyName, string.Empty);
                this.SetIndexProperty(infoStr, propertyName, indexDictionary);
            }

            if (indexDictionary.Keys.Count != 0)
            {
                orderList = indexDictionary.Keys.OrderBy(p => indexDictionary[p]).ToList<string>();
            }

            if (orderList.Count != 0)
            {
                int listPropertyIndex;
                // This lookup always succeeds for the first ordered key, so the List is cut at the
                // earliest key's position.
                if (indexDictionary.TryGetValue(orderList[0], out listPropertyIndex))
                {
                    this.InitListProperty(infoStr, listPropertyIndex, result);
                }

                for (int currentParameterIndex = 0; currentParameterIndex < orderList.Count; currentParameterIndex++)
                {
                    int currentPropertyIndex;
                    if (indexDictionary.TryGetValue(orderList[currentParameterIndex], out currentPropertyIndex))
                    {
                        string fragment = infoStr.Substring(currentPropertyIndex);
                        this.InitConfiguration(fragment, orderList[currentParameterIndex], result);
                    }
                }
            }
            else
            {
                this.InitListProperty(infoStr, infoStr.Length, result);
            }
            return result;
        }

        /// <summary>
        /// The value runs from just after "Key:" to the next ')' and is taken verbatim, spaces
        /// included. The key must occur in parseString with a ')' after it. Only keys already
        /// seeded in result are set.
        /// </summary>
        protected void InitConfiguration(string parseString, string configurationName, Dictionary<string, object> result)
        {
            string key = configurationName + ":";
            int left = parseString.IndexOf(key);
            int right = parseString.IndexOf(')', left + key.Length);
            string value = parseString.Substring(left + key.Length, right - left - key.Length);

            if (result.TryGetValue(configurationName, out object tagValue))
            {
                result[configurationName] = value;
            }
        }

        /// <summary>
        /// Adds List only once; a later call leaves the first value in place.
        /// </summary>
        protected void InitListProperty(string parseString, int configurationStartIndex, Dictionary<string, object> result)
        {
            if (!result.TryGetValue(ListConfigurationProperty, out object tagValue))
            {
                result.Add(ListConfigurationProperty, parseString.Substring(0, configurationStartIndex));
            }
        }

        /// <summary>
        /// Records only the first occurrence of "Key:", and only once per key; keys that do not
        /// occur get no index.
        /// </summary>
        private void SetIndexProperty(string parseString, string configurationName, Dictionary<string, int> indexDictionary)
        {
            int index = parseString.IndexOf(configurationName + ":");

            if (!(index == -1) && !indexDictionary.TryGetValue(configurationName, out int keyProperty))
            {
                indexDictionary.Add(configurationName, index);
                return;
            }
        }
        #endregion [IParseTagConfigurationMethods]
        #endregion [Methods]
    }
}
