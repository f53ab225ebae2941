/*
 * String constants only: twelve setting names, each equal to its constant's name without the PH
 * suffix, and four error texts. Changing a PH value changes the name under which that setting is
 * found, so it has to stay equal to the matching JSON name.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.AddOxProjectSubcontractor
{
    /// <summary>
    /// The add-subcontractor action's setting names (the "placeholders": the JSON names of
    /// <see cref="AddOxProjectSubcontractorActionData"/>) and its error texts.
    /// </summary>
    public static class Constants
    {
        public const string ApiKeyPH = "ApiKey";
        public const string CustomerIdPH = "CustomerId";
        public const string ProjectIdPH = "ProjectId";
        public const string EmailPH = "Email";
        public const string NamePH = "Name";
        public const string PhonePH = "Phone";
        public const string CrewPH = "Crew";
        public const string AddressPH = "Address";
        public const string SalutationPH = "Salutation";
        public const string AreaPH = "Area";
        public const string ContractPH = "Contract";
        public const string ContactPersonPH = "ContactPerson";

        /// <summary>
        /// Only ApiKey, CustomerId, ProjectId and Name have a missing-value text; the other eight
        /// settings have none here.
        /// </summary>
        public const string ApiKeyMissing = "The Ox API key is missing.";
        public const string CustomerIdMissing = "The Ox customer id is missing.";
        public const string ProjectIdMissing = "The Ox project id is missing.";
        public const string NameMissing = "The subcontractor's name is missing.";
    }
}
