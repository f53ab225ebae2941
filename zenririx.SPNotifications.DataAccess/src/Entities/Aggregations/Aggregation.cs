/*
 * Configures an aggregation calculation between a source list and a target list on top of
 * ListsContainerBase. It adds the function to apply, an optional filter, the linking lookup column
 * and an optional change log. Type is not stored, so this constructor is what tags each instance
 * as an aggregation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations
{
    public class Aggregation : ListsContainerBase
    {
        public Aggregation()
            : base()
        {
            this.Type = CalculationType.Aggregation;
        }

        public int FunctionId { get; set; }
        [ForeignKey(nameof(FunctionId))]
        public AggregationFunction Function { get; set; }

        public string Filter { get; set; }

        public string SourceLookupColumnName { get; set; }

        public int? ChangeLogId { get; set; }
        [ForeignKey(nameof(ChangeLogId))]
        public ChangeLog ChangeLog { get; set; }
        
        public RelationshipMode Relationship { get; set; }

        public string SourceColumnData { get; set; } 
    }
}
