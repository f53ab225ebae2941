/*
 * Loads X.509 certificates by thumbprint from the current user's personal store and keeps them in
 * a static dictionary, so each thumbprint reaches the store at most once per process after a
 * successful lookup. Lookup and insertion share one lock, so concurrent callers asking for the
 * same missing thumbprint do not both open the store. Among several matches, the certificate with
 * the latest NotBefore wins, and no match throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace zenririx.SPApps.Common.ServerUtilities.WebAppCertificate
{
    public class WebAppCertificateProvider
    {
        /// <summary>
        /// Keys are the thumbprint strings exactly as passed, compared case-sensitively, so
        /// differently cased thumbprints get separate entries.
        /// </summary>
        static Dictionary<string, X509Certificate2> _certificates = new Dictionary<string, X509Certificate2>();
        static object _syncObject = new object();

        public static X509Certificate2 EnsureLoadCertificates(string certificateThumbprint)
        {
            X509Certificate2 certificate;
            lock (_syncObject)
            {
                if (!_certificates.TryGetValue(certificateThumbprint, out certificate))
                {
                    using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
                    {
                        store.Open(OpenFlags.ReadOnly);

                        // Passing false lets expired or otherwise invalid certificates match as
                        // well.
                        certificate = getCertificate(certificateThumbprint, store, false);

                        // This line runs only after a successful find, so a thrown lookup caches
                        // nothing and a later call searches the store again.
                        _certificates[certificateThumbprint] = certificate;
                    }
                }
            }
            return certificate;
        }

        private static X509Certificate2 getCertificate(string thumbrint, X509Store store, bool isValid)
        {
            var cert = store.Certificates.Find(X509FindType.FindByThumbprint, thumbrint, isValid)
                                         .OfType<X509Certificate2>()
                                         .OrderByDescending(_ => _.NotBefore)
                                         .FirstOrDefault();

            if (cert == null)
            {
                throw new Exception(string.Format("Certificate '{0}' (length={1}) not found in cert store on machine 'local machine' current user",
                    thumbrint, thumbrint.Length));
            }

            return cert;
        }
    }  
}
