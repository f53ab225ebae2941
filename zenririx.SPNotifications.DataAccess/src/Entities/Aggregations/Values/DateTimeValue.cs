/*
 * Stores a nullable date result per item and aggregation through the shared IValueProvider
 * contract.
 */
using System;
using System.ComponentModel.DataAnnotations;
using zenririx.Common.ServiceData.Calculations.Aggregations;

namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values
{
    public class DateTimeValue : BaseValue, IValueProvider<DateTime?>
    {
        public DateTime? Value { get; set; }
    }
}
