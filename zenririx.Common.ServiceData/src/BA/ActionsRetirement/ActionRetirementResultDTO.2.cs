/*
 * Carries the outcome for one keyed item of an actions-retirement check or migration, returned in
 * lists by ActionsRetirementService.
 */
namespace zenririx.Common.ServiceData.BA.ActionsRetirement
{
    public class ActionRetirementResultDTO
    {
        /// <summary>
        /// Starts with no error and an empty, not null, Error string.
        /// </summary>
        public ActionRetirementResultDTO()
        {
            this.HasError = false;
            this.Error = string.Empty;
        }
        public string Key { get; set; }
        public bool HasRetiredAction { get; set; }
        public bool Migrated { get; set; }
        public bool HasError { get; set; }
        public string Error { get; set; }
    }
}
