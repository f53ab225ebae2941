/*
 * Attribute that tags code with an ActionType value, which is passed to the constructor and can be
 * read back or reassigned through the property.
 */
namespace zenririx.SPNotifications.Common.Attributes
{
    using System;

    using zenririx.SPNotifications.DataAccess.Entities;

    public class ActionTypeAttribute : Attribute
    {
        private ActionType actionType;

        public ActionTypeAttribute(ActionType actionType)
        {
            this.ActionType = actionType;
        }

        public ActionType ActionType
        {
            get
            {
                return this.actionType;
            }

            set
            {
                this.actionType = value;
            }
        }
    }
}
