namespace zenririx.Common.ServiceData.Calculations
{
    /// <summary>
    /// Configuration types of calculations
    /// </summary>
    public enum CalculationType
    {
        /// <summary>
        /// Aggregations
        /// </summary>
        Aggregation,
        /// <summary>
        /// Lookup configurations
        /// </summary>
        MetadataInheritance,
        /// <summary>
        /// Calculated Expression configurations
        /// </summary>
        CalculatedExpression,
        /// <summary>
        /// Triggered Actions configurations
        /// </summary>
        TriggeredActions,

        // Other names the code uses for these types (one value, several names). For the mail
        // notices' display names: Calculation is the calculated expression, QueryCalculation the
        // aggregation, FileContentCalculation the metadata inheritance; SystemField is metadata
        // inheritance too (its configuration manager).
        TriggeredAction = TriggeredActions,
        TriggeringAction = TriggeredActions,
        RUN_TRIGGERED_ACTION = TriggeredActions,
        SystemField = MetadataInheritance,
        Calculation = CalculatedExpression,
        QueryCalculation = Aggregation,
        FileContentCalculation = MetadataInheritance
    }

    /// <summary>
    /// Following the CalculationRecord properties for a unified method call to handle those items
    /// </summary>
    public interface ISourceListContainer
    {
        /// <summary>
        /// SourceListUrl represents the URL of the source list for auxilary operations such as "LISTAMOUNTIF"
        /// </summary>
        string SourceListUrl { get; set; }
        /// <summary>
        /// SourceListId represents the GUID of the source list of calculations
        /// </summary>
        System.Guid SourceListId { get; set; }
        /// <summary>
        /// SourceColumnName represents the name and the display name of the source file
        /// </summary>
        string SourceColumnName { get; set; }
        /// <summary>
        /// SourceColumnType represents the file type of the source: String, DateTime, Numeric...
        /// </summary>
        string SourceColumnType { get; set; }
    }

    /// <summary>
    /// Following the CalculationRecord properties for a unified method call to handle those items
    /// </summary>
    public interface ITargetFieldContainer : ITargetableConfiguration
    {
        /// <summary>
        /// TargetColumnName represents the internal name of the target field of the calculation. This field is being set as part of the configuration
        /// </summary>
        string TargetColumnName { get; set; }
    }

    /// <summary>
    /// Following the CalculationRecord properties for a unified method call to handle those items
    /// </summary>
    public interface ITargetListContainer : ITargetableConfiguration
    {
        /// <summary>
        /// TargetListId represents the GUID of the target list of calculations
        /// </summary>
        System.Guid TargetListId { get; set; }
        /// <summary>
        /// TargetColumnName represents the internal name of the target column of the calculation. This field is generated at time of validation.
        /// </summary>
        string TargetColumnName { get; set; }
    }

    /// <summary>
    /// Following the CalculationRecord properties for a unified method call to handle those items
    /// </summary>
    public interface ITargetableConfiguration
    {
        /// <summary>
        /// TargetListUrl represents the URL of the target list
        /// </summary>
        string TargetListUrl { get; set; }
    }
}
