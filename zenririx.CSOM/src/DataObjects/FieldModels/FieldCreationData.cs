/*
 * Plain settable name, description and type, with no behaviour.
 */
namespace zenririx.CSOM.DataObjects.FieldModels
{
    public class FieldCreationData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
    }
}
