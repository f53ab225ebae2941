/*
 * Describes a list column: its title, internal name and type, whether it is sortable or
 * filterable, and its choice values, which stay null until set.
 */
namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class ListField
    {
        public ListField()
        {
        }

        public string Title { get; set; }
        public string InternalName { get; set; }
        public bool Sortable { get; set; }
        public bool Filterable { get; set; }
        public string FieldType { get; set; }
        public string[] Choices { get; set; }
    }
}
