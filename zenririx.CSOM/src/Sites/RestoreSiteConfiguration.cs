/*
 * Holds the settings for restoring a site. SiteRestoreUtility reads Url, UserName, Password,
 * SiteTitle and TemplateName to delete and recreate the site collection.
 */
namespace zenririx.CSOM.Sites
{
    public class RestoreSiteConfiguration
    {
        /// <summary>
        /// Opens the client context. The restored site's url is this value with SiteTitle appended
        /// as a path segment.
        /// </summary>
        private string url;
        private string userName;
        /// <summary>
        /// Kept as plain text. SiteRestoreUtility copies it into a SecureString, and a null value
        /// makes that copy throw.
        /// </summary>
        private string password;
        /// <summary>
        /// Web template name, passed unchanged to tenant site creation.
        /// </summary>
        private string templateName;
        private string siteTitle;
        private string languageCode;

        public RestoreSiteConfiguration()
        {
        }

        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        public string TemplateName
        {
            get
            {
                return this.templateName;
            }
            set
            {
                this.templateName = value;
            }
        }

        public string SiteTitle
        {
            get
            {
                return this.siteTitle;
            }
            set
            {
                this.siteTitle = value;
            }
        }

        public string LanguageCode
        {
            get
            {
                return this.languageCode;
            }
            set
            {
                this.languageCode = value;
            }
        }
    }
}
