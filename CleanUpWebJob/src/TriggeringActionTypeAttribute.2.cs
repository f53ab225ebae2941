/*
 * Class-only attribute that tags a class with an array of TriggeringActionType values; the array
 * reference is kept as given, not copied, and stays settable.
 */
using System;
using zenririx.Common.ServiceData.TriggeringActions;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class TriggeringActionTypeAttribute : Attribute
{
    public TriggeringActionTypeAttribute(TriggeringActionType[] triggeringActionTypes)
    {
        TriggeringActionTypes = triggeringActionTypes;
    }

    public TriggeringActionType[] TriggeringActionTypes { get; set; }
}
