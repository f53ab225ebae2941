/*
 * A tag's value on a record. RecordOutput copies each one into a TagValueOutput, and tagId becomes
 * TagId.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Models
{
    public class TagValueDTO
    {
        public int tagId { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        public int valueType { get; set; }
        public string stringValue { get; set; }
    }
}
