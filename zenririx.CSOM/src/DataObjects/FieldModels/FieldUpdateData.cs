/*
 * Plain holder of a title and an internal name, with no behaviour.
 */
namespace zenririx.CSOM.DataObjects.FieldModels
{
    public class FieldUpdateData
    {
        public string Title { get; set; }
        public string InternalName { get; set; }
    }
}
