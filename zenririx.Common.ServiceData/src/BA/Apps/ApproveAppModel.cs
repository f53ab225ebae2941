/*
 * Identifies an app to approve within a tenant, by tenant id and URL plus app id and internal
 * name; ApproveConnectorModel extends it with connector details.
 */
namespace zenririx.Common.ServiceData.BA.Apps
{
    using System;

    public class ApproveAppModel
    {
        Guid tenantId;
        string tenantUrl;
        Guid appId;
        string appInternalName;

        /// <summary>
        /// Leaves every field at its default, and no setter validates its value.
        /// </summary>
        public ApproveAppModel()
        {
            
        }

        /// <summary>
        /// A value-type Guid, so it is never null; an unassigned id keeps the Guid default.
        /// </summary>
        public Guid TenantId
        {
            get
            {
                return this.tenantId;
            }

            set
            {
                this.tenantId = value;
            }
        }

        public string TenantUrl
        {
            get
            {
                return this.tenantUrl;
            }

            set
            {
                this.tenantUrl = value;
            }
        }

        public Guid AppId
        {
            get
            {
                return this.appId;
            }

            set
            {
                this.appId = value;
            }
        }

        public string AppInternalName
        {
            get
            {
                return this.appInternalName;
            }

            set
            {
                this.appInternalName = value;
            }
        }
    }
}
