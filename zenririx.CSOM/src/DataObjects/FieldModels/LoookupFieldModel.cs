/*
 * Extends the creation data with title, internal name, list, web and lookup identifiers, and four
 * boolean switches.
 */
namespace zenririx.CSOM.DataObjects.FieldModels
{
    public class LoookupFieldModel : FieldCreationData
    {
        public string Title { get; set; }
        public string InternalName { get; set; }

        /// <summary>
        /// The identifiers are held as strings, not Guid values, so they are not checked when set.
        /// </summary>
        public string ParentListId { get; set; }
        public string LookupWebId { get; set; }
        public string LookupListId { get; set; }
        public string LookupField { get; set; }
        public bool Required { get; set; }
        public bool Indexed { get; set; }
        public bool EnforceUniqueValues { get; set; }
        public bool AddToDefaultView { get; set; }
    }
}
