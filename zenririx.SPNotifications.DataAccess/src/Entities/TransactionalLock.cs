/*
 * Holds nothing but a Guid primary key, so the database rejects a second row with the same key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class TransactionalLock
    {
        [Key]
        public Guid LockKey { get; set; }
    }
}
