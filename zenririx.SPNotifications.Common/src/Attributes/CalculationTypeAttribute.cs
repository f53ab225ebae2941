/*
 * Attribute that marks a class with the CalculationType it handles.
 */
namespace zenririx.SPNotifications.Common.Attributes
{
    using System;

    using zenririx.Common.ServiceData.Calculations;

    /// <summary>
    /// AttributeUsage limits this attribute to classes. The constructor stores the value through
    /// the property setter, so both paths use the same backing field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CalculationTypeAttribute : Attribute
    {
        private CalculationType calculationType;

        public CalculationTypeAttribute(CalculationType calculationType)
        {
            this.CalculationType = calculationType;
        }

        public CalculationType CalculationType
        {
            get
            {
                return this.calculationType;
            }

            set
            {
                this.calculationType = value;
            }
        }
    }
}
