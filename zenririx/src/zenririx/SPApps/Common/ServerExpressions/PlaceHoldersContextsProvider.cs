/*
 * Resolves placeholder keys to placeholder context objects and lists placeholder definitions by
 * reflecting over types that derive from PlaceHolderContext and carry
 * PlaceHolderContextDefinitionAttribute. A key goes to the injected factory first, and the
 * attributed types are searched by key prefix only when the factory declines it. Looking up a
 * function by name works the same way, but it compares lower-cased names cut at the first
 * parenthesis and can search extra assemblies. To list definitions, the code creates the root
 * types and lets each build its own tree from a map of every attributed type to its attributes.
 * Nothing is cached, so each call reflects over the assembly again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public class PlaceHoldersContextsProvider
    {
        /// <summary>
        /// Consulted first by GetPlaceHolderContextByKey; its CreatePlaceHolder is only called for
        /// keys it says it can create.
        /// </summary>
        readonly IPlaceHoldersFactory _placeHoldersFactory;

        public IPlaceHoldersFactory PlaceHoldersFactory { get { return _placeHoldersFactory; } }

        readonly zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType _acceleratorsToUseIn;

        public zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType AcceleratorsToUseIn { get { return _acceleratorsToUseIn; } }

        /// <summary>
        /// Neither argument is checked; a null factory makes GetPlaceHolderContextByKey throw on
        /// its first call.
        /// </summary>
        public PlaceHoldersContextsProvider(IPlaceHoldersFactory placeHoldersFactory,
            zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType acceleratorsToUseIn)
        {
            _placeHoldersFactory = placeHoldersFactory;
            _acceleratorsToUseIn = acceleratorsToUseIn;
        }

        /// <summary>
        /// Resolution order is the factory, then the first attributed type whose attribute key
        /// matches, then a plain PlaceHolderContext holding just the key. If several types match,
        /// the one that reflection lists first wins.
        /// </summary>
        public PlaceHolderContext GetPlaceHolderContextByKey(string key)
        {
            if (PlaceHoldersFactory.CanCreatePlaceHolder(key))
            {
                return PlaceHoldersFactory.CreatePlaceHolder(key);
            }

            Type placeHolderContextType = GetAvailablePlaceHolderContextTypes().FirstOrDefault(e => MatchTypeDefinitionAttribute(e, key));

            if (null == placeHolderContextType)
            {
                return new PlaceHolderContext(key);
            }

            // Activator needs a public parameterless constructor and throws without one.
            PlaceHolderContext result = Activator.CreateInstance(placeHolderContextType) as PlaceHolderContext;
            if (result == null)
            {
                return null;
            }

            // Key is set to the caller's full key, not the attribute's key; Data comes from the
            // same attribute that matched, found again by the same rule.
            result.Key = key;
            PlaceHolderContextDefinitionAttribute placeHolderContextAttr = GetTypeDefinitionAttribute(placeHolderContextType, key);
            result.Data = placeHolderContextAttr.Data;

            return result;
        }

        /// <summary>
        /// A key matches when it begins with one of the type's attribute keys (they carry the "[[@");
        /// a function's key ("[[@Loop('ListUrlOrTitleOrId', ...)]]") when it calls that function.
        /// </summary>
        bool MatchTypeDefinitionAttribute(Type t, string key)
            => GetTypeDefinitionAttribute(t, key) != null;

        /// <summary>
        /// Attributes are tried in the order reflection returns them, and the first whose key
        /// matches is used.
        /// </summary>
        static PlaceHolderContextDefinitionAttribute GetTypeDefinitionAttribute(Type t, string key)
            => GetAvailablePlaceHolderContextTypeDefinitionAttributes(t)
            .FirstOrDefault(placeHolderContextDefinitionAttribute => KeyMatches(placeHolderContextDefinitionAttribute.Key, key));

        static bool KeyMatches(string attributeKey, string key)
            => !string.IsNullOrEmpty(attributeKey) && (key.StartsWith(attributeKey)
                || (attributeKey.IndexOf('(') > 0 && key.StartsWith(attributeKey.Substring(0, attributeKey.IndexOf('(') + 1))));

        /// <summary>
        /// Searches this assembly first and then the custom ones, so a type here wins over a custom
        /// type with the same name. Returns null when no display name matches or when the matched
        /// type is not a FunctionV2PlaceHolderContext.
        /// </summary>
        public static FunctionV2PlaceHolderContext GetFunctionContextByName(string functionName, params System.Reflection.Assembly[] customAssemblies)
        {
            FunctionV2PlaceHolderContext result = null;

            List<System.Reflection.Assembly> assembliesToSearch = new List<System.Reflection.Assembly>();
            assembliesToSearch.Add(typeof(PlaceHoldersContextsProvider).Assembly);
            // A null or empty params array limits the search to this assembly.
            if (customAssemblies != null && customAssemblies.Length > 0)
            {
                assembliesToSearch.AddRange(customAssemblies);
            }

            List<Type> availableTypes = new List<Type>();
            foreach (var assemblyToSearch in assembliesToSearch)
            {
                availableTypes.AddRange(GetAvailablePlaceHolderContextTypesFromAssembly(assemblyToSearch));
            }

            // Compares normalized names, so GetFileContent and the display name
            // GetFileContent('file path', shouldEvaluate) both become getfilecontent.
            Type contextType = availableTypes.FirstOrDefault(e => GetAvailablePlaceHolderContextTypeDefinitionAttributes(e).Any(a => PlaceHoldersContextsProvider.NormalizeImplicitFunction(functionName) ==
                    PlaceHoldersContextsProvider.NormalizeImplicitFunction(a.DisplayName)));

            if (null != contextType)
            {
                result = Activator.CreateInstance(contextType) as FunctionV2PlaceHolderContext;
            }

            return result;
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Otherwise it lower-cases the text before the
        /// first '(', or the whole text when there is none, so LocalTimeToUTC('x') gives
        /// localtimetoutc.
        /// </summary>
        private static string NormalizeImplicitFunction(string context)
        {
            if (string.IsNullOrEmpty(context))
            {
                return context;
            }

            int index = context.IndexOf('(');
            return index == -1
                ? context.ToLower()
                : context.Substring(0, index).ToLower();
        }

        /// <summary>
        /// Only types with no attribute naming a ParentContext deriving from PlaceHolderContext are
        /// used as roots. Each root builds its own subtree from the type-to-attributes map.
        /// </summary>
        public IEnumerable<zenririx.Common.ServiceData.Calculations.CalculatedExpression.PlaceholderDefinition> GetAllAvailablePlaceHoldersDefinitions(PlaceHolderContextData contextData)
        {
            IEnumerable<Type> placeHoldersTypes = GetAvailablePlaceHolderContextTypes().Where<Type>(
                e => GetAvailablePlaceHolderContextTypeDefinitionAttributes(e).Any());

            // Maps every attributed type to its attribute list; the map is passed unchanged to
            // every BuildPlaceHolderDefinition call.
            var placeHoldersTypesWithAttributes = placeHoldersTypes.ToDictionary(e => e, e => GetAvailablePlaceHolderContextTypeDefinitionAttributes(e));

            //build root placeholders
            Type[] rootPlaceHoldersTypes = placeHoldersTypes.Where<Type>(
                e => !GetAvailablePlaceHolderContextTypeDefinitionAttributes(e)
                    .Any<PlaceHolderContextDefinitionAttribute>(r => typeof(PlaceHolderContext)
                        .IsAssignableFrom(r.ParentContext))).ToArray<Type>();

            // Shared by all roots: each BuildPlaceHolderDefinition call receives this list, and
            // its final contents are returned as an array.
            List<zenririx.Common.ServiceData.Calculations.CalculatedExpression.PlaceholderDefinition> rootPlaceholders =
                new List<zenririx.Common.ServiceData.Calculations.CalculatedExpression.PlaceholderDefinition>();

            foreach (Type placeholderType in rootPlaceHoldersTypes)
            {
                // A new instance is created for each attribute, so a type with two attributes
                // builds twice, once per attribute.
                GetAvailablePlaceHolderContextTypeDefinitionAttributes(placeholderType).ToList().ForEach(
                    e => (Activator.CreateInstance(placeholderType) as PlaceHolderContext).BuildPlaceHolderDefinition(rootPlaceholders, contextData, placeHoldersTypesWithAttributes, e));
            }
            return rootPlaceholders.ToArray();
        }

        /// <summary>
        /// Builds field placeholders under a temporary definition named
        /// camlqueryref.ref.value.currentlist and returns only its children, not the container
        /// itself.
        /// </summary>
        public IEnumerable<zenririx.Common.ServiceData.Calculations.CalculatedExpression.PlaceholderDefinition> GetFieldsPlaceHoldersDefinitions(PlaceHolderContextData contextData)
        {
            Dictionary<Type, List<PlaceHolderContextDefinitionAttribute>> placeHoldersTypesWithAttributes =
                GetAvailablePlaceHolderContextTypes()
                    .Where<Type>(e => typeof(PlaceHolderContext).IsAssignableFrom(e))
                    .ToDictionary(e => e, e => GetAvailablePlaceHolderContextTypeDefinitionAttributes(e));

            zenririx.Common.ServiceData.Calculations.CalculatedExpression.PlaceholderDefinition currentListPlaceHolder =
                new zenririx.Common.ServiceData.Calculations.CalculatedExpression.PlaceholderDefinition("camlqueryref.ref.value.currentlist");

            FeildsPlaceHoldersContext feildsHolders = new FeildsPlaceHoldersContext();
            // FeildsPlaceHoldersContext fills the container's PlaceHolders, using the
            // type-to-attributes map built above.
            feildsHolders.BuildPlaceHolderDefinitions(currentListPlaceHolder, contextData, placeHoldersTypesWithAttributes);

            return currentListPlaceHolder.PlaceHolders.ToArray();
        }

        /// <summary>
        /// Returns a new list holding only the entries whose Enabled is true; the input list is
        /// left as it was.
        /// </summary>
        private List<zenririx.Common.ServiceData.Calculations.CalculatedExpression.PlaceholderDefinition> GetEnabledPlaceholdersDefinitions(
            List<zenririx.Common.ServiceData.Calculations.CalculatedExpression.PlaceholderDefinition> holders)
        {
            return holders.Where(e => e.Enabled).ToList();
        }

        /// <summary>
        /// Virtual so that a subclass can supply other types; by default only this assembly is
        /// searched. GetPlaceHolderContextByKey and both definition methods go through it, but the
        /// static GetFunctionContextByName does not.
        /// </summary>
        protected virtual IEnumerable<Type> GetAvailablePlaceHolderContextTypes()
            => GetAvailablePlaceHolderContextTypesFromAssembly(typeof(PlaceHoldersContextsProvider).Assembly);

        /// <summary>
        /// Returns a lazy query, so each enumeration reflects over the assembly again.
        /// Assembly.GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot
        /// be loaded.
        /// </summary>
        protected static IEnumerable<Type> GetAvailablePlaceHolderContextTypesFromAssembly(System.Reflection.Assembly assembly)
        {
            return assembly.GetTypes().Where(e => typeof(PlaceHolderContext).IsAssignableFrom(e) && GetAvailablePlaceHolderContextTypeDefinitionAttributes(e).Any());
        }

        /// <summary>
        /// A type may carry several definition attributes; types with none give an empty list.
        /// </summary>
        private static List<PlaceHolderContextDefinitionAttribute> GetAvailablePlaceHolderContextTypeDefinitionAttributes(Type t) =>
            t.GetCustomAttributes<PlaceHolderContextDefinitionAttribute>().ToList();
    }
}
