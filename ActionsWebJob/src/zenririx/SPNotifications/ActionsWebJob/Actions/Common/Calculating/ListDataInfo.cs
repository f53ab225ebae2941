/*
 * Describes one list to read: its tenant, ID, URL and web, its columns and any extra columns to
 * retrieve.
 */
using System;
using System.Collections.Generic;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating
{
    public class ListDataInfo
    {
        /// <summary>
        /// Both collections start empty, so callers can add to them without a null check.
        /// </summary>
        public ListDataInfo()
        {
            this.Columns = new List<ListDataColumnInfo>();
            this.AdditionalRetriveColumns = new List<string>();
        }

        public Guid TenantId { get; set; }

        public Guid ListId { get; set; }

        public string ListUrl { get; set; }

        public string WebUrl { get; set; }

        public List<string> AdditionalRetriveColumns { get; set; }

        public List<ListDataColumnInfo> Columns { get; set; }
    }
}
