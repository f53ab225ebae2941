/*
 * Carries what is needed to evaluate placeholders for one list item: the item, its list id and
 * fields, the tenant and solution ids, the web url, whether versions are used, and the providers
 * for placeholder contexts, column data retrieval and field values.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation;
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Models
{
    public class EvaluatePlaceholderModel
    {
        public Guid ListId { get; set; }
        public ListItem Item { get; set; }
        public List<Field> Fields { get; set; }
        public bool VersionsUsed { get; set; }
        public Guid TenantId { get; set; }
        public string WebUrl { get; set; }
        public Guid SolutionId { get; set; }
        public PlaceHoldersContextsProvider PlaceHoldersProvider { get; set; }
        public ColumnDataRetriversProvider ColumnDataRetriversProvider { get; set; }
        public IEvaluationFieldValuesProvider FieldValuesProvider { get; set; }
    }
}
