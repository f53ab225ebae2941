/*
 * Builds a tree of placeholder definitions from PlaceHolderContextDefinitionAttribute metadata,
 * where each attribute's ParentContext names the context type it sits under.
 * BuildPlaceHolderDefinition adds one root definition and calls BuildPlaceHolderDefinitions. That
 * adds the current type's child definitions and its property attributes, then creates each child
 * context type with Activator and recurses into it. Every level filters attributes by the current
 * action type in the same way. PlaceHolderContextData carries the inputs shared across the
 * recursion and loads the target list's fields on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.Common.ServiceData.Calculations.Expressions;
using zenririx.Common.SPAccessProvider.ContextProviders;
using zenririx.CSOM.DataProviders;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders
{
    public class PlaceHolderContext
    {
        public PlaceHolderContext(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Needed by Activator.CreateInstance in BuildPlaceHolderDefinitions, which builds child
        /// contexts without a key.
        /// </summary>
        public PlaceHolderContext()
        {
        }

        // Shared data key suffixes of the site, web and list property contexts, and the key
        // prefixes of the action output and variable placeholders.
        protected const string Prefix_SitePlaceholdersContextData = "_SitePlaceholdersContextData";
        protected const string Prefix_WebPlaceholdersContextData = "_WebPlaceholdersContextData";
        protected const string Prefix_ListPlaceholdersContextData = "ListPlaceholdersContextData_";
        protected const string CtxVar_Actions = "[[@Actions.";
        protected const string CtxVar_Vars = "[[@Variables.";

        /// <summary>
        /// Appears in the NotSupportedException message thrown by the base Evaluate.
        /// </summary>
        public string Key { get; set; }
        public object Value { get; set; }
        public object Data { get; set; }

        public virtual void BuildPlaceHolderDefinitions(PlaceholderDefinition definition, PlaceHolderContextData contextData, Dictionary<Type, List<PlaceHolderContextDefinitionAttribute>> allContextAttributes)
        {
            // Only attribute entries whose key type is not this class or one of its base classes
            // are expanded here, and of those only the attributes that name this context as their
            // ParentContext (its children), so the recursion follows the tree down and ends. Each kept list is
            // filtered by action type: an attribute with no ActionTypes always passes, otherwise
            // the current action type must match one comma-separated entry exactly, e.g.
            // "Create,Edit" matches "Edit" but not "edit" or " Edit".
            var placeHolders=allContextAttributes
                .Where(x => x.Key.IsAssignableFrom(this.GetType()) == false)
                .ToDictionary(x => x.Key, x => x.Value.Where(attr => attr.ParentContext == GetType() && (string.IsNullOrEmpty(attr.ActionTypes) || (!string.IsNullOrEmpty(contextData.CurrentActionType) && attr.ActionTypes.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries).Contains(contextData.CurrentActionType)))).Select(attr => GetDefinitionFromAttribute(attr)).ToList());
            // The definitions added here are the same objects the loop below fills in, so their
            // children appear under them in the tree.
            definition.PlaceHolders.AddRange(placeHolders.Values.SelectMany(x=>x));
            // Property attributes are added as leaves: they get the action filter but no
            // ParentContext check, and the loop below does not recurse into them.
            AddPlaceHoldersFromProperties(definition, contextData);
            foreach (var type in placeHolders.Keys)
            {
                // One instance per child context type serves all of that type's definitions.
                var instance = Activator.CreateInstance(type) as PlaceHolderContext;
                foreach (var inner in placeHolders[type])
                {
                    // The whole attribute map is passed down unchanged; the parent filter above
                    // keeps the recursion from looping back to an ancestor.
                    instance.BuildPlaceHolderDefinitions(inner, contextData, allContextAttributes);
                }
            }
        }

        /// <summary>
        /// Adds the root definition one attribute of this context describes, with everything
        /// below it, when the attribute is available for the current action type.
        /// </summary>
        public virtual void BuildPlaceHolderDefinition(List<PlaceholderDefinition> rootPlaceholders, PlaceHolderContextData contextData, Dictionary<Type, List<PlaceHolderContextDefinitionAttribute>> allContextAttributes, PlaceHolderContextDefinitionAttribute attribute)
        {
            if (!IsPlaceHolderAvailableforAction(attribute, contextData.CurrentActionType))
            {
                return;
            }
            // Only the root call passes contextData.Prefix; nested definitions are built with the
            // default empty prefix.
            var definition = GetDefinitionFromAttribute(attribute, contextData.Prefix);
            rootPlaceholders.Add(definition);
            BuildPlaceHolderDefinitions(definition, contextData, allContextAttributes);
        }

        /// <summary>
        /// GetProperties returns the public properties of the runtime type. Because AllowMultiple
        /// is set, one property can add several definitions.
        /// </summary>
        private void AddPlaceHoldersFromProperties(PlaceholderDefinition definition, PlaceHolderContextData contextData)
        {
            foreach (PropertyInfo propertyInfo in GetType().GetProperties())
            {
                var attributes = propertyInfo.GetCustomAttributes<PlaceHolderContextDefinitionAttribute>();
                if (attributes != null)
                {
                
                    definition.PlaceHolders.AddRange(attributes.Where(attr =>(string.IsNullOrEmpty(attr.ActionTypes) || (!string.IsNullOrEmpty(contextData.CurrentActionType) && attr.ActionTypes.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries).Contains(contextData.CurrentActionType)))).Select(attr => GetDefinitionFromAttribute(attr)));
                }
            }
        }


        /// <summary>
        /// Only Key and DisplayName are read here. A non-empty Key gives an executable definition
        /// whose Literal is that key. An empty or null Key gives a plain definition that only
        /// groups others.
        /// </summary>
        protected virtual PlaceholderDefinition GetDefinitionFromAttribute(PlaceHolderContextDefinitionAttribute attribute,string prefix="")
        {
            if (!string.IsNullOrEmpty(attribute.Key))
            {
                return new ExecutablePlaceHolderDefinition(attribute.DisplayName)
                { Literal = attribute.Key };
            }
            return new PlaceholderDefinition(attribute.DisplayName);
        }

        protected internal virtual void Evaluate(ExpressionDataSource dataSource)
        {
            throw new NotSupportedException("Placeholder @ctx." + Key +
                                            " is in inncorrect context - inner evaluation not supported");
        }

        /// <summary>
        /// The base context has no data to load, so it returns false.
        /// </summary>
        public virtual bool PrepareData(ClientContext context,ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            return false;
        }

        /// <summary>
        /// With ActionTypes null or empty, the result is true for any action, even a null one.
        /// "Create,,Edit" splits to Create and Edit, so "Edit" matches. A null currentActionType
        /// fails any non-empty ActionTypes.
        /// </summary>
        public static bool IsPlaceHolderAvailableforAction(PlaceHolderContextDefinitionAttribute attr, string currentActionType)
        {
            return string.IsNullOrEmpty(attr.ActionTypes) || (!string.IsNullOrEmpty(currentActionType) && attr.ActionTypes.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries).Contains(currentActionType));
        }


    }

    /// <summary>
    /// Holds the per-build inputs. All of them are set once in the constructor and exposed
    /// read-only.
    /// </summary>
    public class PlaceHolderContextData
    {
        private readonly Guid _listId;
        private readonly IContextProvider _tenantContextProvider;
        private readonly ExpressionAcceleratorType _acceleratorsToUseIn;
        private readonly string _currentActionType;
        private readonly string _prefix;

        public PlaceHolderContextData(IContextProvider contextProvider, Guid listId, ExpressionAcceleratorType acceleratorsToUseIn,string currentActionType,string prefix="")
        {
            this._tenantContextProvider = contextProvider;
            this._listId = listId;
            this._acceleratorsToUseIn = acceleratorsToUseIn;
            this._currentActionType = currentActionType;
            this._prefix = prefix;
        }

        public ExpressionAcceleratorType AcceleratorsToUseIn => _acceleratorsToUseIn;
        public string CurrentActionType => _currentActionType;

        public string Prefix => _prefix;

        /// <summary>
        /// Returns visible fields that are neither calculated nor computed, followed by the
        /// lookup fields not among them (hidden lookups are included).
        /// </summary>
        public IEnumerable<Field> GetFeilds()
        {
            // Each call gets a context from the provider and loads the list's fields again; no
            // result is cached.
            var context = _tenantContextProvider.GetContext();
            var dataProvider = new ListDataProvider(_listId, context);

            var targetList = dataProvider.GetById(_listId);
            dataProvider.LoadListProperties(p => p.BaseType);

            var allFields = dataProvider.LoadListFields();
            var fields = new List<Field>();
            foreach (var field in allFields)
            {
                // This pass keeps visible, non-calculated, non-computed fields in the order
                // LoadListFields returns them.
                if (field.FieldTypeKind != FieldType.Calculated && field.FieldTypeKind != FieldType.Computed && !field.Hidden)
                {
                    fields.Add(field);
                }
            }

            // A lookup field is never calculated or computed, so the first pass drops a lookup
            // only when it is hidden. For example, visible Title and a hidden lookup Parent come
            // out as [Title, Parent].
            var possibleMasterfields = allFields.Where(f => f.FieldTypeKind == FieldType.Lookup && !fields.Contains(f)).ToList();
            if (possibleMasterfields.Count > 0)
            {
                fields.AddRange(possibleMasterfields);
            }

            return fields;
        }
    }

    /// <summary>
    /// Can decorate classes, methods and properties. Each attribute instance becomes its own
    /// definition.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property,
        AllowMultiple = true )]
    public class PlaceHolderContextDefinitionAttribute : Attribute
    {
        public PlaceHolderContextDefinitionAttribute(string displayName)
        {
            DisplayName = displayName;
            // By default the attribute applies in every accelerator listed here and belongs to the
            // Form group.
            AcceleratorsToUseIn = ExpressionAcceleratorType.Design | ExpressionAcceleratorType.Desktop |
                                  ExpressionAcceleratorType.Mobile |
                                  ExpressionAcceleratorType.Service | ExpressionAcceleratorType.ServiceApp;
            Group = PlaceholderGroup.Form;
        }

        public string DisplayName { get; set; }
        /// <summary>
        /// A non-empty Key makes GetDefinitionFromAttribute produce an executable definition with
        /// the key as its literal.
        /// </summary>
        public string Key { get; set; }
        public bool KeyStartWith { get; set; }
        public bool ExpandedByDefault { get; set; }
        /// <summary>
        /// BuildPlaceHolderDefinitions adds a class-level attribute as a child only while expanding
        /// this exact context type.
        /// </summary>
        public Type ParentContext { get; set; }
        public Object Data { get; set; }
        public string ClientSideFunctionName { get; set; }
        public ExpressionAcceleratorType AcceleratorsToUseIn { get; set; }
        public PlaceholderGroup Group { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// A comma-separated list matched case-sensitively and without trimming; empty entries are
        /// ignored.
        /// </summary>
        public string ActionTypes { get; set; }

    }
}
