using System.Collections.Generic;
namespace zenririx.Common.ServiceData.SelectiveDeployment
{
    /// <summary>
    /// Collection type so a list of options can be passed or returned as one object; it adds no
    /// members of its own.
    /// </summary>
    public class SelectiveDeploymentOptionsDTO : List<SelectiveDeploymentOptionDTO>
    {
    }

    /// <summary>
    /// Node of a template change tree: each item can hold child items and conflicts of its own.
    /// </summary>
    public class TemplateChangeItemDTO
    {
        private List<TemplateChangeItemDTO> items;
        private List<ConflictDTO> conflicts;

        public string UniqueKey { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string ChangeType { get; set; }
        public bool ForceOverwrite { get; set; }
        public bool Selected { get; set; }
        public bool Disabled { get; set; }
        public int ActionTypes { get; set; }
        /// <summary>
        /// Lazily created, so reading Items never returns null even after the serializer or a
        /// caller sets it to null.
        /// </summary>
        public List<TemplateChangeItemDTO> Items { get => items ?? (items = new List<TemplateChangeItemDTO>()); set => items = value; }
        /// <summary>
        /// Same rule as Items: a null assignment is replaced by an empty list on the next read.
        /// </summary>
        public List<ConflictDTO> Conflicts { get => conflicts ?? (conflicts = new List<ConflictDTO>()); set => conflicts = value; }
        public bool AutomaticUncheck { get; set; }
        public string InfoMessage { get; set; }
        /// <summary>
        /// Indicates that the plantemplate file was excluded.
        /// </summary>
        public bool Excluded { get; set; }
        /// <summary>
        /// Indicates what is the option or item to exclude the object.
        /// </summary>
        public string ExcludedBy { get; set; }
        /// <summary>
        /// Indicates that the selectivedeploymentoptiondto was excluded by name.
        /// </summary>
        public bool NameExcluded { get; set; }

        public TemplateChangeItemDTO()
        {
        }
    }
}
