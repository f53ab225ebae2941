/*
 * Pairs an aggregation type's numeric code with its display text.
 */
using System;

namespace zenririx.Common.ServiceData.Calculations.Aggregations
{
    public class AggregationTypeModel
    {
        public AggregationTypeModel()
        {

        }
        public string Text { get; set; }
        public int Type { get; set; }
    }
}
