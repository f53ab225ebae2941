namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    using System;

    /// <summary>
    /// Accelerator type
    /// </summary>
    [Flags]
    public enum ExpressionAcceleratorType
    {
        /// <summary>
        /// None
        /// </summary>
        none = 0
        ,
        /// <summary>
        /// zenriRix Calculated expressions
        /// </summary>
        zenririxCalculatedExpressions = 1
        ,
        /// <summary>
        /// zenriRix Scheduled Actions
        /// </summary>
        zenririxScheduledActions = 2
        ,
        /// <summary>
        /// zenriRix Triggered actions actions when an item is added to the list
        /// </summary>
        zenririxTriggeredActions = 4
        ,
        /// <summary>
        /// zenriRix Scheduled Actions Filter
        /// </summary>
        zenririxScheduledActions_Filter = 8
        ,
        /// <summary>
        /// zenriRix Triggered Actions tiggered by HTTP trigger
        /// </summary>
        zenririxTriggeredActions_HttpTrigger = 16
        ,
        /// <summary>
        /// All of them additive
        /// </summary>
        All = zenririxCalculatedExpressions | zenririxScheduledActions | zenririxTriggeredActions | zenririxScheduledActions_Filter | zenririxTriggeredActions_HttpTrigger
        ,
        /// <summary>
        /// Placeholders for Functions
        /// </summary>
        PlaceholderFunctions = zenririxScheduledActions_Filter | zenririxTriggeredActions | zenririxTriggeredActions_HttpTrigger | zenririxScheduledActions
        ,
        /// <summary>
        /// Placeholders for many but not all (not rowid for example)
        /// </summary>
        PlaceholderFields = zenririxCalculatedExpressions | zenririxTriggeredActions | zenririxScheduledActions
        ,
        /// <summary>
        /// Placeholders for IsChanged($FILDNAME$)
        /// </summary>
        PlaceholderFieldIsChanged = zenririxTriggeredActions
        ,
        /// <summary>
        /// Placeholders for item
        /// </summary>
        PlaceholderItem = zenririxCalculatedExpressions | zenririxTriggeredActions | zenririxScheduledActions
        ,
        /// <summary>
        /// Placeholders for Lookup fields item
        /// </summary>
        PlaceholderLookupFields = zenririxTriggeredActions | zenririxScheduledActions
    }    
}
