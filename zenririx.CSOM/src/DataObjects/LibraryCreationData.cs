/*
 * Pairs a title with a list of field definitions.
 */
using zenririx.CSOM.DataObjects.FieldModels;
using System.Collections.Generic;

namespace zenririx.CSOM.DataObjects
{
    public class LibraryCreationData
    {
        public LibraryCreationData()
        {
            // Starts the list empty, so callers can add entries without creating it first.
            this.FieldCreationData = new List<FieldCreationData>();
        }

        public string Title { get; set; }

        public List<FieldCreationData> FieldCreationData { get; set; }
    }
}
