/*
 * Describes a service endpoint: its URL, optional credentials, and read-only host and host id
 * values that identify the target.
 */
namespace DALTETEC.GARSALIX.SharePoint
{
    public interface IWebServiceContract
    {
        string ServiceUrl { get; set; }
        IWebServiceCredential Credentials { get; set; }
        string Host { get; }
        string HostId { get; }
    }
}
