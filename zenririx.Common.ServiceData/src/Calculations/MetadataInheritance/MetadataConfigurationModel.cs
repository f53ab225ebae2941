namespace zenririx.Common.ServiceData.Calculations.MetadataInheritance
{
    /// <summary>
    /// Metadata inheritance: copies values from the source list into the target list through the
    /// lookup column TargetLookupColumnName. The calculation type is fixed in the constructor.
    /// </summary>
    public class MetadataConfigurationModel : CalculationListsContainerModel
    {
        public MetadataConfigurationModel()
        {
            this.CalculationType = CalculationType.MetadataInheritance;
        }

        public string TargetLookupColumnName { get; set; }

        public RelationshipMode Relationship { get; set; }
    }
}
