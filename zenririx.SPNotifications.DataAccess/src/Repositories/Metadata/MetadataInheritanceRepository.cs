using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.Metadata
{
    /// <summary>
    /// Represents repository for working with metadata inheritance entity
    /// </summary>
    public class MetadataInheritanceRepository : RetrieveCalculationConfigurationBaseRepository<MetadataInheritance>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        public MetadataInheritanceRepository(NotificationsContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns metadata by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MetadataInheritance GetMetadataById(int id) =>
            dbSet
                .Where(x => x.Id == id && !x.NeedToDelete)
                .Include(x => x.SourceChangeLogColumnRef.ChangeLogColumn.ChangeLog)
                .Include(x => x.TargetChangeLogColumnRef.ChangeLogColumn.ChangeLog)
                .FirstOrDefault();


        /// <summary>
        /// Returns metadata
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="targetListUrl"></param>
        /// <param name="targetFieldName"></param>
        /// <returns></returns>
        public MetadataInheritance GetMetadata(Guid tenantId, string targetListUrl, string targetFieldName) =>
             dbSet
                .Where(x => x.TenantId == tenantId && x.TargetListUrl == targetListUrl && x.TargetColumnName == targetFieldName && !x.NeedToDelete)
                .Include(x => x.SourceChangeLogColumnRef.ChangeLogColumn.ChangeLog)
                .Include(x => x.TargetChangeLogColumnRef.ChangeLogColumn.ChangeLog)
                .FirstOrDefault();

        /// <summary>
        /// Get metadata by source columns ref
        /// </summary>
        /// <param name="currRefs"></param>
        /// <returns></returns>
        public IEnumerable<MetadataInheritance> GetMetadatasBySourceColumnsRef(int[] currRefs)
        {
            // currRefs.Any is translated by Entity Framework into a SQL predicate; an empty array
            // matches nothing and returns an empty result.
            return dbSet.Include(x => x.TargetChangeLogColumnRef.ChangeLogColumn).Where(x => currRefs.Any(r => x.SourceChangeLogColumnRefId == r) && !x.NeedToDelete).ToArray();
        }
        /// <summary>
        /// Get metadata by target column ref
        /// </summary>
        /// <param name="currRefs"></param>
        /// <returns></returns>
        public IEnumerable<MetadataInheritance> GetMetadatasByTargetColumnsRef(int[] currRefs)
        {
            // Unlike the source lookup, the target column reference is not included and has to be
            // loaded separately.
            return dbSet.Where(x => currRefs.Any(r => x.TargetChangeLogColumnRefId == r) && !x.NeedToDelete).ToArray();
        }

        /// <summary>
        /// Returns calculation type for this repository
        /// </summary>
        /// <returns></returns>
        protected override CalculationType GetCalculationType()
        {
            // Tells the base retrieval logic that these configurations belong to metadata
            // inheritance.
            return CalculationType.MetadataInheritance;
        }

        /// <summary>
        /// Returns configurations by source list id and web url
        /// </summary>
        /// <param name="soourceListId"></param>
        /// <param name="webUrl"></param>
        /// <returns></returns>
        public override IEnumerable<IRetrievableConfiguration> GetConfigurationsBySourceListIdAndWebUrl(Guid soourceListId, string webUrl)
        {
            // ToList runs the query before the cast, so the cast to IRetrievableConfiguration
            // happens in memory instead of inside the database query.
            return dbSet.Where(x => x.SourceListId == soourceListId && x.WebUrl == webUrl && !x.NeedToDelete)
                .Include(x => x.PublishData)
                .ToList()
                .Cast<IRetrievableConfiguration>();
        }
    }
}
