/*
 * Turns an aggregation type number and a field type name into a new aggregation processor, so each
 * call that does not throw returns a fresh instance.
 */
using System;

internal sealed class BlockFactory
{
    public BlockFactory()
    {
    }

    /// <summary>
    /// Date-time fields support only types 2, 3 and 4. Types 1 and 5 exist only for other field
    /// types.
    /// </summary>
    public IAggregationProcessor CreateBlock(int aggregationType, string fieldType)
    {
        // The comparison is exact and case-sensitive, so "datetime" or a null field type falls
        // through to the general switch below.
        if (fieldType == "DateTime")
        {
            switch (aggregationType)
            {
                case 3:
                    return new DateTimeMinAggregator();
                case 4:
                    return new DateTimeAggregationProjection();
                case 2:
                    return new CountAggregationBuilder();
                default:
                    // An unsupported type throws instead of returning null.
                    throw new Exception("Unsupported aggregation type.");
            }
        }

        // Type 3 with a "Number" field yields MinAggregationBuilder, whereas with "DateTime" it
        // yields DateTimeMinAggregator.
        switch (aggregationType)
        {
            case 1:
                return new SumAggregationCalculation();
            case 3:
                return new MinAggregationBuilder();
            case 4:
                return new NumberAggregationQuery();
            // Type 2 maps to the same class on both paths.
            case 2:
                return new CountAggregationBuilder();
            case 5:
                return new AverageAggregationCalculation();
            default:
                throw new Exception("Unsupported aggregation type.");
        }
    }
}
