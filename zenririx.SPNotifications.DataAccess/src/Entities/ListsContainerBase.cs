/*
 * Adds source and target list and column settings to CalculationBase for calculations that read
 * one list and write another. Only SourceListId, TargetListUrl, TargetListId and TargetColumnName
 * are indexed. SourceListUrl is required but has no length cap or index.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class ListsContainerBase : CalculationBase,
        ISourceListContainer, 
        ITargetListContainer,
        ITargetableConfiguration, 
        ITargetFieldContainer
    {
        [Required]
        public string SourceListUrl { get; set; }

        [Required]
        [Index]
        public Guid SourceListId { get; set; }

        public string SourceColumnName { get; set; }

        public string SourceColumnType { get; set; }

        [Required]
        [Index]
        [MaxLength(256)]
        public string TargetListUrl { get; set; }

        [Required]
        [Index]
        public Guid TargetListId { get; set; }

        [Index]
        [MaxLength(256)]
        public string TargetColumnName { get; set; }
    }
}
