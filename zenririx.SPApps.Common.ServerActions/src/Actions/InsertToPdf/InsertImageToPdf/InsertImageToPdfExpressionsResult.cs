/*
 * Typed values produced by InsertImageToPdfAction.GetExpressionResults from the evaluated
 * expressions and read by its image-loading and insert steps. ListItemId is kept as text and
 * parsed when the source item is loaded. Width and Height are 0 when their text did not parse, and
 * TargetListItemId is already parsed.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertImageToPdf
{
    public class InsertImageToPdfExpressionsResult : BaseInsertImageToPdfExpressionsResult
    {
        private string _listItemId;
        private string _imageSource;
        private string _base64;
        private int _width;
        private int _height;
        private int _targetListItemId;

        public InsertImageToPdfExpressionsResult() : base()
        {
        }

        public string ListItemId { get => _listItemId; set => _listItemId = value; }

        public string ImageSource { get => _imageSource; set => _imageSource = value; }
        public string Base64 { get => _base64; set => _base64 = value; }
        public int Width { get => _width; set => _width = value; }
        public int Height { get => _height; set => _height = value; }
        public int TargetListItemId { get => _targetListItemId; set => _targetListItemId = value; }
    }
}
