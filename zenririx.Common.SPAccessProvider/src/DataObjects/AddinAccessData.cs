/*
 * Holds a client id and client secret as a plain pair of settable values; neither setter checks
 * its input, so an unset ClientId reads as the Guid default and an unset ClientSecret as null.
 */
using System;

namespace zenririx.Common.SPAccessProvider.DataObjects
{
    public class AddinAccessData
    {
        private Guid clientId;

        /// <summary>
        /// Client Id.
        /// </summary>
        public Guid ClientId
        {
            get
            {
                return this.clientId;
            }
            set
            {
                this.clientId = value;
            }
        }

        private string clientSecret;

        /// <summary>
        /// Client secret.
        /// </summary>
        public string ClientSecret
        {
            get
            {
                return this.clientSecret;
            }
            set
            {
                this.clientSecret = value;
            }
        }
    }
}
