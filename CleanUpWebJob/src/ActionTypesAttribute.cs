/*
 * Tags a class with the action types it serves; ActionHandlerFactory matches a requested type
 * against this array.
 */
using System;
using zenririx.SPNotifications.DataAccess.Entities;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class ActionTypesAttribute : Attribute
{
    public ActionTypesAttribute(params ActionType[] actionTypes)
    {
        ActionTypes = actionTypes;
    }

    public ActionType[] ActionTypes { get; set; }
}
