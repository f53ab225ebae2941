/*
 * Output form of a single tag value. SetupFromDTO fills it from a TagValueDTO, turning tagId into
 * TagId.
 */
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Models;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Outputs
{
    public class TagValueOutput
    {
        public int TagId { get; set; }
        public string TagName { get; set; }
        public int TagType { get; set; }
        public int TagValueType { get; set; }
        public string StringValue { get; set; }

        /// <summary>
        /// Overwrites all five properties on each call. A null dtoTag throws
        /// NullReferenceException.
        /// </summary>
        public void SetupFromDTO(TagValueDTO dtoTag)
        {
            this.TagId = dtoTag.tagId;
            this.TagName = dtoTag.name;
            this.TagType = dtoTag.type;
            this.TagValueType = dtoTag.valueType;
            this.StringValue = dtoTag.stringValue;
        }
    }
}
