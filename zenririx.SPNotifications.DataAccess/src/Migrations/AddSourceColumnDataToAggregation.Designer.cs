namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddSourceColumnDataToAggregation : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddSourceColumnDataToAggregation));
        
        string IMigrationMetadata.Id
        {
            get { return "202208151131581_AddSourceColumnDataToAggregation"; }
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
