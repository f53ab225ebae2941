/*
 * Chooses an aggregation processor from a numeric statistics type and a value type name. Only the
 * exact, case-sensitive value type "DateTime" takes the first switch, which accepts types 2, 3 and
 * 4. Any other value type, null included, uses the second switch, which accepts 1 to 5. Any other
 * code throws.
 */
using System;

internal sealed class ActivityFactory
{
    public ActivityFactory()
    {
    }

    public IAggregationProcessor Create(int statsType, string valueType)
    {
        if (valueType == "DateTime")
        {
            switch (statsType)
            {
                case 3:
                    return new DateTimeMinAggregator();
                case 4:
                    return new DateTimeMaxAggregation();
                case 2:
                    return new CountAggregationBuilder();
                default:
                    throw new Exception("The statistics type is not supported.");
            }
        }

        // For example, Create(4, "Number") returns NumberAggregationQuery, which keeps the
        // per-item maximum, while Create(4, "DateTime") returns DateTimeMaxAggregation.
        switch (statsType)
        {
            case 1:
                return new SumAggregationCalculation();
            case 3:
                return new MinAggregationBuilder();
            case 4:
                return new NumberAggregationQuery();
            case 2:
                return new CountAggregationBuilder();
            case 5:
                return new AverageAggregationCalculation();
            default:
                throw new Exception("The statistics type is not supported.");
        }
    }
}
