/*
 * JSON shape for number columns, stating whether the field shows as a percentage.
 */
namespace zenririx.CSOM.ColumnDataRetrievers.JSONModels
{
    public class NumberColumnData
    {
        private bool _isPercentage;

        public NumberColumnData()
        {

        }

        public bool IsPercentage { get => _isPercentage; set => _isPercentage = value; }
    }
}
