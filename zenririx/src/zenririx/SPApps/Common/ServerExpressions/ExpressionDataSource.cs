/*
 * Carries the data one expression evaluation reads for a list item: identifiers, field values
 * keyed by internal name, per-field info, shared objects and loop position. The loop values
 * manager fills one per loop item, with FieldValues holding normalized values and
 * OriginalFieldValues left empty.
 */
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext;
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public class ExpressionDataSource
    {
        public ExpressionDataSource()
        {
        }

        /// <summary>
        /// ListItemId reads and writes this same value.
        /// </summary>
        public int ItemId { get; set; }

        /// <summary>
        /// The item id under the name ExpressionValuesManager reads it by.
        /// </summary>
        public int ListItemId { get => ItemId; set => ItemId = value; }

        public Guid TenantId { get; set; }

        public Guid SolutionId { get; set; }

        public string WebUrl { get; set; }

        public Guid ListId { get; set; }

        public Dictionary<string, string> FieldValues { get; set; }

        public Dictionary<string, string> OriginalFieldValues { get; set; }

        public Dictionary<string, string> AdditionalFieldInfo { get; set; }

        public Dictionary<string, object> ItemRelatedData { get; set; }

        public Dictionary<string, object> SharedData { get; set; }

        public bool VersionsUsed { get; set; }

        /// <summary>
        /// When true, Expression.Evaluate enables the evaluator it builds.
        /// </summary>
        public bool TestEvaluation { get; set; }

        /// <summary>
        /// When true, Expression.Evaluate gives the evaluator a script loader built on the prepared
        /// ClientContext.
        /// </summary>
        public bool SupportExternalResourceLoading { get; set; }

        public Dictionary<String, Type> CustomNormalizers { get; set; }

        public LoopData LoopData { get; set; }

        public LoopParentExpressionContextData LoopParentExpressionContextData { get; set; }

        /// <summary>
        /// Zero-based loop position, set together with ItemsCount by the loop manager.
        /// </summary>
        public int ItemIndex { get; set; }

        public int ItemsCount { get; set; }
    }
}
