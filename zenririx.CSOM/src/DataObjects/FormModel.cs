/*
 * Names a form and ties it to a list id and form type, all strings.
 */
using zenririx.CSOM.DataObjects.FieldModels;

namespace zenririx.CSOM.DataObjects
{
    public class FormModel
    {
        public string Name { get; set; }
        public string ListId { get; set; }
        public string FormType { get; set; }
    }
}
