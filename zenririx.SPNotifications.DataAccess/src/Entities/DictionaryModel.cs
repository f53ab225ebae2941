/*
 * Base for lookup tables: an Id, a display name, a system name of at most 25 characters and a
 * required sort order.
 */
using System.ComponentModel.DataAnnotations;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public abstract class DictionaryModel
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(256)]
        public string DisplayName { get; set; }

        [Required]
        [MaxLength(25)]
        public string SystemName { get; set; }

        [Required]
        public int Order { get; set; }
    }
}
