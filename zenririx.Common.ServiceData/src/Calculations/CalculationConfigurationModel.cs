using System;

namespace zenririx.Common.ServiceData.Calculations
{
    /// <summary>
    /// Fields every calculation configuration shares, as the API receives and returns them. Each
    /// derived model fixes CalculationType in its constructor; OriginalCalculationType is the type of
    /// the stored configuration the model replaces.
    /// </summary>
    public class CalculationConfigurationModel
    {
        public int Id { get; set; }

        public CalculationType CalculationType { get; set; }

        public CalculationType OriginalCalculationType { get; set; }

        public Guid TenantId { get; set; }

        public string WebUrl { get; set; }

        public Guid SolutionId { get; set; }

        public Guid CustomerIdentifier { get; set; }

        public bool IncrementVersion { get; set; }

        public bool Disabled { get; set; }

        /// <summary>
        /// Run state read from the stored configuration's Info text.
        /// </summary>
        public InfoModel StateInfo { get; set; }

        public int ErrorsCount { get; set; }
    }
}
