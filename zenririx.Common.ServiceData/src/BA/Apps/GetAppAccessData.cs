/*
 * Holds an app's access description: its internal name, client id and display name, and four
 * permission arrays split between Graph and SP and between app and delegated permissions.
 */
namespace zenririx.Common.ServiceData.BA.Apps
{
    public class GetAppAccessData
    {
        string internalName;
        string clientId;
        string displayName;
        /// <summary>
        /// Each permission array is null until assigned, which differs from an empty array, so
        /// callers that loop over them need a null check.
        /// </summary>
        string[] graphAppPermissions;
        string[] graphDelegatedPermissions;
        string[] spAppPermissions;
        string[] spDelegatedPermissions;

        /// <summary>
        /// Leaves every field at its default: null strings and null arrays.
        /// </summary>
        public GetAppAccessData()
        {

        }

        public string InternalName
        {
            get
            {
                return this.internalName ;
            }

            set
            {
                this.internalName = value;
            }
        }

        public string ClientId
        {
            get
            {
                return this.clientId ;
            }

            set
            {
                this.clientId = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.displayName = value;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, so changing its elements changes this
        /// object's data; the other three arrays behave the same way.
        /// </summary>
        public string[] GraphAppPermissions
        {
            get
            {
                return this.graphAppPermissions ;
            }

            set
            {
                this.graphAppPermissions = value;
            }
        }

        public string[] GraphDelegatedPermissions
        {
            get
            {
                return this.graphDelegatedPermissions ;
            }

            set
            {
                this.graphDelegatedPermissions = value;
            }
        }

        public string[] SPAppPermissions
        {
            get
            {
                return this.spAppPermissions ;
            }

            set
            {
                this.spAppPermissions = value;
            }
        }

        public string[] SPDelegatedPermissions
        {
            get
            {
                return this.spDelegatedPermissions ;
            }

            set
            {
                this.spDelegatedPermissions = value;
            }
        }
    }
}
