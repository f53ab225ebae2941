namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddRelationshipForMIAndAggregationTables : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddRelationshipForMIAndAggregationTables));
        
        string IMigrationMetadata.Id
        {
            get { return "202205260730094_AddRelationshipForMIAndAggregationTables"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
