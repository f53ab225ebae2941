/*
 * JSON shape for image columns: one property holding the list root folder's server-relative URL.
 */
namespace zenririx.CSOM.ColumnDataRetrievers.JSONModels
{
    public class ImageColumnData
    {
        private string _listServerRelativeUrl;

        public ImageColumnData()
        {

        }

        public string ListServerRelativeUrl { get => _listServerRelativeUrl; set => _listServerRelativeUrl = value; }
    }
}
