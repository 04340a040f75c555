/*
 * Stores the address of a remote service and, optionally, credentials for calling it, and derives
 * the host name from that address. The class is marked Serializable. Every member except
 * ServiceUrl has XmlIgnore, so XmlSerializer writes only the URL, and credentials and derived
 * values must be supplied again after a round trip. Host and HostId parse the URL each time they
 * are read and never throw.
 */
using System;
using System.Xml.Serialization;

namespace DALTETEC.GARSALIX.SharePoint.WebServices {
    [Serializable]
    public class WebServiceContract : IWebServiceContract {

        public WebServiceContract() {
        }

        public WebServiceContract(string serviceUrl) {
            this.ServiceUrl = serviceUrl;
        }

        public WebServiceContract(string serviceUrl, IWebServiceCredential credentials) {
            this.ServiceUrl = serviceUrl;
            this.Credentials = credentials;
        }

        #region IWebServiceContract Members

        /// <summary>
        /// Backed by an explicit field, so the binary serialization allowed by Serializable stores
        /// it under the field name.
        /// </summary>
        public string ServiceUrl {
            get { return this.serviceUrl; }
            set { this.serviceUrl = value; }
        }

        [XmlIgnore()]
        public IWebServiceCredential Credentials { get; set; }

        [XmlIgnore()]
        public string Host {
            // The Uri constructor throws on a null, relative or malformed URL; the catch turns any
            // such failure into an empty string.
            get {
                try {
                    return new Uri(this.ServiceUrl).Host;
                }
                catch {
                    return string.Empty;
                }
            }
        }

        [XmlIgnore()]
        public string HostId {
            // Prefixes the host with a fixed label to form an identifier. It gives an empty string
            // under the same conditions as Host, never a bare prefix.
            get {
                try {
                    return string.Format("DALTETEC.GARSALIX:{0}", new Uri(this.ServiceUrl).Host);
                }
                catch {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region Member Variables

        private string serviceUrl;

        #endregion
    }

}
