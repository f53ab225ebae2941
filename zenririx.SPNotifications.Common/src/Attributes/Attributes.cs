/*
 * Declares two attributes that tag classes with an ActionType or a CalculationType value, so code
 * that reads the attributes can map a class to the type it handles. Both keep their value in a
 * private field behind a public property that the constructor sets.
 */
using System;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.Common.Attributes
{
    /// <summary>
    /// Describes an action type represented by a class.
    /// </summary>
    public class ActionTypeAttribute : Attribute
    {
        /// <summary>
        /// Backing field for ActionType; it is set through the property in the constructor.
        /// </summary>
        private ActionType _actionType;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionTypeAttribute"/> class.
        /// </summary>
        /// <param name="actionType">Default action type</param>
        public ActionTypeAttribute(ActionType actionType)
        {
            // Without an AttributeUsage declaration this attribute may be applied to any target,
            // at most once per element.
            ActionType = actionType;
        }
        
        /// <summary>
        /// The action type declared in the custom aggregation type class
        /// </summary>
        public ActionType ActionType { get => _actionType; set => _actionType = value; }
    }

    /// <summary>
    /// Describes a calculation type represented by a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CalculationTypeAttribute : Attribute
    {
        /// <summary>
        /// Backing field for CalculationType; this attribute may only be placed on classes.
        /// </summary>
        private CalculationType _calculationType;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationTypeAttribute"/> class.
        /// </summary>
        /// <param name="calculationType">Default calculation type</param>
        public CalculationTypeAttribute(CalculationType calculationType)
        {
            CalculationType = calculationType;
        }
        
        /// <summary>
        /// The calculation type declared in the custom aggregation type class
        /// </summary>
        public CalculationType CalculationType { get => _calculationType; set => _calculationType = value; }
    }
}
