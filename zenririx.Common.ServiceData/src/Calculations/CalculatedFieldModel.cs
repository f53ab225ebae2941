namespace zenririx.Common.ServiceData.Calculations
{
    /// <summary>
    /// One calculated field of a list: which calculation fills which target field, and its state.
    /// </summary>
    public class CalculatedFieldModel
    {
        public int CalculationId { get; set; }

        public CalculationType CalculationType { get; set; }

        public string FieldName { get; set; }

        public string ListUrl { get; set; }

        public bool Disabled { get; set; }

        /// <summary>
        /// The configuration's Info text, which holds its run state and errors.
        /// </summary>
        public string StateInfo { get; set; }
    }
}
