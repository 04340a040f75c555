/*
 * Supplies client certificates from the current user's personal store and sets how server
 * certificates are checked. The constructor replaces ServicePointManager's global validation
 * callback. That affects every request in the process that uses that callback, not just requests
 * from this class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;
using System.Net;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.ServiceLocationManagement
{
    public sealed class CertificateLocator : ICertificateLocator
    {
        /// <summary>
        /// Null until the first GetClientCertificates call, which fills it. Later calls return the
        /// same array, so certificates added to the store afterwards are not seen.
        /// </summary>
        private X509Certificate[] userCertificates;

        public CertificateLocator()
        {
            ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback(ServerCertificateValidationHandler);
        }

        public X509Certificate[] GetClientCertificates()
        {
            if (this.userCertificates == null)
            {
                // Without a location argument the store is opened for the current user, the same
                // store GetClientCertificate uses.
                X509Store userCaStore = new X509Store(StoreName.My);

                userCaStore.Open(OpenFlags.ReadOnly);
                System.Collections.Generic.List<X509Certificate> userCerts = new System.Collections.Generic.List<X509Certificate>();
                for (int i = 0; i < userCaStore.Certificates.Count; i++)
                {
                    try
                    {
                        X509Certificate cert = userCaStore.Certificates[i];
                        userCerts.Add(cert);
                    }
                    catch
                    {
                    }
                }
                userCaStore.Close();
                this.userCertificates = userCerts.ToArray();
            }

            return this.userCertificates;
        }

        /// <summary>
        /// Looks a certificate up by its thumbprint. Any failure, including no match where col[0]
        /// throws, returns null.
        /// </summary>
        public X509Certificate2 GetClientCertificate(string id)
        {
            X509Certificate2 certificate = null;
            try
            {
                X509Store userCaStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                userCaStore.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection col = userCaStore.Certificates.Find(X509FindType.FindByThumbprint, id, false);
                certificate = col[0];
            }
            catch
            {
            }

            return certificate;
        }

        private bool ServerCertificateValidationHandler(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when the platform reported no policy errors, such as
            // a name mismatch or an untrusted chain.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
