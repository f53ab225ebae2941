/*
 * Named lock row keyed by a database-generated Guid and tied many-to-many to Action rows through
 * its Actions collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class Lock
    {
        public Lock()
        {
            // Starts empty, so actions can be attached before the lock is saved.
            this.Actions = new List<Action>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Key { get; set; }

        [Required]
        [Index]
        [MaxLength(250)]
        public string Value { get; set; }

        public virtual ICollection<Action> Actions { get; set; }
    }
}
