using System.Security.Cryptography.X509Certificates;

namespace DALTETEC.GARSALIX.SharePoint.WebServices.ServiceLocationManagement
{
    /// <summary>
    /// Finds the client certificates sent with the requests to SharePoint.
    /// </summary>
    public interface ICertificateLocator
    {
        /// <summary>
        /// May return null or an empty array; callers handle both.
        /// </summary>
        X509Certificate[] GetClientCertificates();

        X509Certificate2 GetClientCertificate(string id);
    }
}
