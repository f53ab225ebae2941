/*
 * Publishing record referenced by calculations and triggering actions through PublishDataId, with
 * an indexed publish Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class PublishData
    {
        [Key]
        public int Id { get; set; }
        [Index]
        public Guid PublishId { get; set; }
        public int ContextProviderType { get; set; }
    }
}
