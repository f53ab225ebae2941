/*
 * Typed DateTime view over the base Value. The getter returns null when Value is null or holds
 * anything other than a boxed DateTime.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects
{
    using System;

    public class DateTimeItemAggregationValue : ItemAggregationValue
    {
        public DateTime? ValueTyped
        {
            get
            {
                if (this.Value == null)
                {
                    return null;
                }

                return this.Value as DateTime?;
            }
            set
            {
                this.Value = value;
            }
        }
    }
}
