using System;

internal sealed class ActivityFactory
{
    public ActivityFactory()
    {
    }

    /// <summary>
    /// DateTime values accept only statistics types 2, 3 and 4. Other value types accept 1 to 5.
    /// Any other number throws.
    /// </summary>
    public AggregationQuery Create(int statsType, string valueType)
    {
        // The comparison is exact and case-sensitive. Any other value type, including null, goes
        // to the number switch.
        if (valueType == "DateTime")
        {
            switch (statsType)
            {
                case 3:
                    return new DateTimeMinAggregation();
                case 4:
                    return new DateTimeMaxAggregation();
                case 2:
                    return new CountAggregationQuery();
                default:
                    throw new Exception("The statistics type is not supported.");
            }
        }

        switch (statsType)
        {
            case 1:
                return new SumAggregationQuery();
            case 3:
                return new NumberAggregationQuery2();
            case 4:
                return new NumberAggregationQuery();
            case 2:
                return new CountAggregationQuery();
            case 5:
                return new AverageAggregationQuery();
            default:
                throw new Exception("The statistics type is not supported.");
        }
    }
}
