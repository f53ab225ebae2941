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
        ,
        // The hosts and expression kinds the placeholders, the actions and the API name besides
        // the ones above, one flag each (None and ScheduledActions are the flags above).
        None = none
        ,
        ScheduledActions = zenririxScheduledActions
        ,
        Design = 1 << 5
        ,
        Desktop = 1 << 6
        ,
        Mobile = 1 << 7
        ,
        Service = 1 << 8
        ,
        ServiceApp = 1 << 9
        ,
        WebClient = 1 << 10
        ,
        Workflow = 1 << 11
        ,
        WorkflowFrontEnd = 1 << 12
        ,
        JavaScript = Service
        ,
        JavaScriptWithVersions = ServiceApp
        ,
        NodeJS = 1 << 15
        ,
        CSharp = 1 << 16
        ,
        SQL = 1 << 17
        ,
        Notifications = 1 << 18
        ,
        GridView = 1 << 19
        ,
        GenerateExcel = 1 << 20
        ,
        DocumentGeneration = 1 << 21
        ,
        EmailAndListButton = 1 << 22
        ,
        ActionConditions = 1 << 23
        ,
        ListValidation = 1 << 24
        ,
        FieldExpressions = 1 << 25
        ,
        FormulaExpressions = 1 << 26
        ,
        CustomBranchingConditionExpression = 1 << 27
        ,
        CustomExpressionMacros = 1 << 28
        ,
        DATEBYDAYSDIFFERENCE = 1 << 29
        ,
        // Names 007/019/004 use for flags above (joined), and one new flag.
        Server = Service, Browser = WebClient, FormulaAccelerator = FormulaExpressions, List = zenririxTriggeredActions,
        ViewXml = GridView, CamlQuery = zenririxScheduledActions_Filter, PreRenderChanges = 1 << 30
    }    
}
