// Stands in for EntityFramework.DynamicFilters (not served by NuGet here): the members the project calls
// (DbModelBuilder.Filter, DbContext.EnableFilter / DisableFilter), doing the filtering for real.
// A filter "name: entity property equals value" is added to every query over an entity set whose CLR type
// is (or derives from / implements) the filter's entity type, by an EF6 command-tree interceptor. The
// predicate carries a parameter that switches the filter off, so cached query plans stay right: a command
// interceptor sets that parameter from the context's enabled/disabled state at every execution.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace EntityFramework.DynamicFilters
{
    public static class DynamicFilterExtensions
    {
        internal const string ParameterPrefix = "DynamicFilterOff_";

        internal sealed class FilterDefinition
        {
            public string Name; public Type EntityType; public string PropertyName; public object Value;
        }

        internal static readonly ConcurrentDictionary<string, FilterDefinition> Filters = new ConcurrentDictionary<string, FilterDefinition>();
        private static readonly ConditionalWeakTable<DbContext, HashSet<string>> Disabled = new ConditionalWeakTable<DbContext, HashSet<string>>();
        private static readonly object InstallLock = new object();
        private static bool installed;

        /// <summary>Rows of TEntity are returned only where the property equals value (while the filter is enabled).</summary>
        public static void Filter<TEntity, TProperty>(this DbModelBuilder modelBuilder, string filterName, Expression<Func<TEntity, TProperty>> path, TProperty value)
        {
            var member = (path.Body is UnaryExpression u ? u.Operand : path.Body) as MemberExpression
                         ?? throw new ArgumentException("The filter path must name a property: " + path, nameof(path));
            Filters[filterName] = new FilterDefinition { Name = filterName, EntityType = typeof(TEntity), PropertyName = member.Member.Name, Value = value };
            lock (InstallLock)
            {
                if (installed) return;
                DbInterception.Add(new FilterTreeInterceptor());
                DbInterception.Add(new FilterParameterInterceptor());
                installed = true;
            }
        }

        public static void DisableFilter(this DbContext context, string filterName)
        {
            var set = Disabled.GetOrCreateValue(context);
            lock (set) set.Add(filterName);
        }

        public static void EnableFilter(this DbContext context, string filterName)
        {
            var set = Disabled.GetOrCreateValue(context);
            lock (set) set.Remove(filterName);
        }

        internal static bool IsDisabled(DbContext context, string filterName)
        {
            if (context == null || !Disabled.TryGetValue(context, out var set)) return false;
            lock (set) return set.Contains(filterName);
        }
    }

    /// Adds "property = value OR @DynamicFilterOff_name IS NOT NULL" over each filtered entity set scan.
    internal sealed class FilterTreeInterceptor : IDbCommandTreeInterceptor
    {
        public void TreeCreated(DbCommandTreeInterceptionContext interceptionContext)
        {
            if (interceptionContext.OriginalResult.DataSpace != DataSpace.CSpace) return;
            if (!(interceptionContext.Result is DbQueryCommandTree tree)) return;
            var visitor = new FilterVisitor(tree.MetadataWorkspace);
            var query = tree.Query.Accept(visitor);
            if (visitor.Changed)
                interceptionContext.Result = new DbQueryCommandTree(tree.MetadataWorkspace, tree.DataSpace, query, true, tree.UseDatabaseNullSemantics);
        }
    }

    internal sealed class FilterVisitor : DefaultExpressionVisitor
    {
        private readonly MetadataWorkspace workspace;
        public bool Changed;
        public FilterVisitor(MetadataWorkspace workspace) { this.workspace = workspace; }

        public override DbExpression Visit(DbScanExpression expression)
        {
            var result = base.Visit(expression);
            if (!(expression.Target.ElementType is EntityType entityType)) return result;
            var clrType = ClrTypeOf(entityType);
            foreach (var filter in DynamicFilterExtensions.Filters.Values)
            {
                if (!entityType.Properties.Contains(filter.PropertyName)) continue;
                if (clrType != null && !filter.EntityType.IsAssignableFrom(clrType)) continue;
                var binding = result.BindAs("DynamicFilter_" + filter.Name + "_" + entityType.Name);
                var switchedOff = TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Boolean))
                    .Parameter(DynamicFilterExtensions.ParameterPrefix + filter.Name);
                var predicate = binding.Variable.Property(filter.PropertyName).Equal(DbExpressionBuilder.Constant(filter.Value))
                    .Or(switchedOff.IsNull().Not());
                result = binding.Filter(predicate);
                Changed = true;
            }
            return result;
        }

        private Type ClrTypeOf(EntityType cspaceType)
        {
            if (!(workspace.GetItemCollection(DataSpace.OSpace) is ObjectItemCollection objectItems)) return null;
            foreach (var ospaceType in objectItems.GetItems<EntityType>())
                if (ospaceType.Name == cspaceType.Name && workspace.GetEdmSpaceType(ospaceType) == cspaceType)
                    return objectItems.GetClrType(ospaceType);
            return null;
        }
    }

    /// Sets each filter's switch parameter from the executing context: NULL while enabled, true when disabled.
    internal sealed class FilterParameterInterceptor : IDbCommandInterceptor
    {
        private static void SetSwitches(DbCommand command, DbContext context)
        {
            foreach (DbParameter p in command.Parameters)
            {
                var name = p.ParameterName.TrimStart('@', ':');
                if (!name.StartsWith(DynamicFilterExtensions.ParameterPrefix, StringComparison.Ordinal)) continue;
                var filterName = name.Substring(DynamicFilterExtensions.ParameterPrefix.Length);
                p.Value = DynamicFilterExtensions.IsDisabled(context, filterName) ? (object)true : DBNull.Value;
            }
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> c) => SetSwitches(command, c.DbContexts.FirstOrDefault());
        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> c) => SetSwitches(command, c.DbContexts.FirstOrDefault());
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> c) => SetSwitches(command, c.DbContexts.FirstOrDefault());
        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> c) { }
        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> c) { }
        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> c) { }
    }
}
