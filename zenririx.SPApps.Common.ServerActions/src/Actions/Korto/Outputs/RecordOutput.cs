/*
 * Flat output form of a Korto record. SetupFromDTO copies the fields of a RecordDTO into
 * Record-prefixed properties and turns each tag value into a TagValueOutput. Tags is created on
 * first read, so callers can add to it without a null check.
 */
using zenririx.SPApps.Common.ServerActions.Actions.Korto.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Outputs
{
    public class RecordOutput
    {
        private List<TagValueOutput> _tags;

        public int RecordId { get; set; }
        public string RecordExternalId { get; set; }
        public string RecordName { get; set; }
        public double RecordVersion { get; set; }
        public string RecordActor { get; set; }
        public DateTime? RecordCreatedAt { get; set; }
        public string RecordCreatedBy { get; set; }
        public int RecordDownloadsCount { get; set; }
        public int RecordEditCount { get; set; }
        public List<TagValueOutput> Tags
        {
            // Setting Tags to null makes the next read start with a fresh empty list.
            get { return _tags ?? (_tags = new List<TagValueOutput>()); }
            set { _tags = value; }
        }

        /// <summary>
        /// Call this on a new instance. Scalar fields are overwritten, but tags are appended, so
        /// calling it twice with the same DTO doubles the Tags list. A null dtoRecord throws
        /// NullReferenceException.
        /// </summary>
        public void SetupFromDTO(RecordDTO dtoRecord)
        {
            this.RecordId = dtoRecord.id;
            this.RecordExternalId = dtoRecord.externalId;
            this.RecordName = dtoRecord.name;
            this.RecordActor = dtoRecord.actor;
            this.RecordCreatedAt = dtoRecord.createdAt;
            this.RecordCreatedBy = dtoRecord.createdBy;
            this.RecordVersion = dtoRecord.version;
            this.RecordDownloadsCount = dtoRecord.downloadsCount;
            this.RecordEditCount = dtoRecord.editCount;

            // The DTO's tags getter returns an empty list instead of null, so a record without
            // tags simply adds nothing here.
            if(dtoRecord.tags != null)
            {
                // Copies each tag field by field rather than through TagValueOutput.SetupFromDTO.
                // A record with two tag values adds two entries in the same order.
                this.Tags.AddRange(dtoRecord.tags.Select(x => new TagValueOutput()
                {
                    TagId = x.tagId,
                    TagName = x.name,
                    TagType = x.type,
                    TagValueType = x.valueType,
                    StringValue = x.stringValue
                }));
            }
        }
    }
}
