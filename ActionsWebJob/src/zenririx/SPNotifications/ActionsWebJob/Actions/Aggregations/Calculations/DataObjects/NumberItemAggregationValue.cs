/*
 * Typed double view over the base Value. A null Value, a boxed int or any other non-double reads
 * back as null.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects
{
    public class NumberItemAggregationValue : ItemAggregationValue
    {
        public double? ValueTyped
        {
            get
            {
                if (this.Value == null)
                {
                    return null;
                }

                return this.Value as double?;
            }
            set
            {
                this.Value = value;
            }
        }
    }
}
