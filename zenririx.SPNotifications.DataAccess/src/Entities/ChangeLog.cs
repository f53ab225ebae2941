/*
 * Tracks one list per tenant, with its webhook and event receiver identifiers and the last change
 * token read. GetTokenTicks reads a tick value out of that token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class ChangeLog
    {
        [Key]
        public int Id { get; set; }
        public string WebHookId { get; set; }
        public string EventRecieversIdentifier { get; set; }

        public string LastChangeToken { get; set; }

        [Index]
        public Guid TenantId { get; set; }

        [Index]
        public Guid ListId { get; set; }

        [Index]
        [MaxLength(255)]
        public string ListUrl { get; set; }

        public List<ChangeLogColumn> Columns { get; set; }

        /// <summary>
        /// Takes the fourth semicolon-separated field, so "a;b;c;42" gives 42; a null token, fewer
        /// than four fields or a non-numeric field throws.
        /// </summary>
        public long GetTokenTicks()
        {
            return long.Parse(this.LastChangeToken.Split(';')[3]);
        }
    }
}
