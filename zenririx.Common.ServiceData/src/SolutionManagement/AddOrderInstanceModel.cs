/*
 * Carries three settable values, a manual order id, a site URL and a customer email, with no
 * checks; ManualOrderId defaults to 0 and the strings to null until set.
 */
namespace zenririx.Common.ServiceData.SolutionManagement
{
    public class AddOrderInstanceModel
    {
        #region Private Variables

        private int _manualOrderId;
        private string _siteUrl;
        private string _customerEmail;

        #endregion Private Variables

        #region Public Properties

        public int ManualOrderId {
            get { return _manualOrderId; }
            set { _manualOrderId = value; }
        }

        public string SiteUrl
        {
            get { return _siteUrl; }
            set { _siteUrl = value; }
        }

        public string CustomerEmail
        {
            get { return _customerEmail; }
            set { _customerEmail = value; }
        }

        #endregion Public Properties
    }
}
