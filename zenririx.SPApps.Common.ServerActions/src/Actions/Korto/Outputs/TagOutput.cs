/*
 * Output form of a tag definition. SetupFromDTO fills it from a TagDTO by copying the id, name,
 * type, value type and creation time one to one.
 */
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Models;
using System;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Outputs
{
    public class TagOutput
    {
        public int TagId { get; set; }
        public string TagName { get; set; }
        public int TagType { get; set; }
        public int TagValueType { get; set; }
        public DateTime? TagCreatedAt { get; set; }

        /// <summary>
        /// Overwrites every property on each call. A null dtoTag throws NullReferenceException.
        /// </summary>
        public void SetupFromDTO(TagDTO dtoTag)
        {
            this.TagId = dtoTag.id;
            this.TagName = dtoTag.name;
            this.TagType = dtoTag.type;
            this.TagValueType = dtoTag.valueType;
            this.TagCreatedAt = dtoTag.createdAt;
        }
    }
}
