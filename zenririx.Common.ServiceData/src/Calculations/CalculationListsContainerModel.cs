using System;

namespace zenririx.Common.ServiceData.Calculations
{
    /// <summary>
    /// A calculation that reads a column of a source list and writes a column of a target list.
    /// </summary>
    public class CalculationListsContainerModel : CalculationConfigurationModel, ISourceListContainer, ITargetListContainer
    {
        public string SourceListUrl { get; set; }

        public Guid SourceListId { get; set; }

        public string SourceColumnName { get; set; }

        public string SourceColumnType { get; set; }

        public string TargetListUrl { get; set; }

        public Guid TargetListId { get; set; }

        public string TargetColumnName { get; set; }
    }
}
