/*
 * Describes one column tracked by a change log: its type, an optional related list and free-form
 * column data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class ChangeLogColumn
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(128)]
        [Index]
        public string FieldName { get; set; }

        public string FieldType { get; set; }

        [Index]
        public Guid? RelatedListId { get; set; }

        public string RelatedListUrl { get; set; }

        public string ColumnData { get; set; }

        public int ChangeLogId { get; set; }
        [ForeignKey(nameof(ChangeLogId))]
        public ChangeLog ChangeLog { get; set; }

        /// <summary>
        /// Appends the related list id to the name, so one field tied to different related lists
        /// gets distinct keys. A null id appends nothing and leaves the bare field name.
        /// </summary>
        public string GetDbFieldName()
        {
            return FieldName + RelatedListId;
        }
    }
}
