using System;
using System.Net;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.SharePoint.WebServices
{
    /// <summary>
    /// Credentials of a web service given as BSTR pointers (user name, optionally "DOMAIN\user", and password).
    /// The pointers belong to the caller, who frees them.
    /// </summary>
    public class WebServiceCredential : IWebServiceCredential
    {
        public IntPtr Username { get; set; }

        public IntPtr Password { get; set; }

        public NetworkCredential GetNetworkCredential()
        {
            if (this.Username == IntPtr.Zero)
            {
                return null;
            }

            string userName = Marshal.PtrToStringBSTR(this.Username);
            // A missing password becomes an empty string, not null.
            string password = this.Password == IntPtr.Zero ? string.Empty : Marshal.PtrToStringBSTR(this.Password);

            int separator = userName.IndexOf('\\');
            if (separator > 0)
            {
                return new NetworkCredential(userName.Substring(separator + 1), password, userName.Substring(0, separator));
            }

            return new NetworkCredential(userName, password);
        }

        /// <summary>
        /// Only forgets the pointers; freeing them stays with their owner.
        /// </summary>
        public void Dispose()
        {
            this.Username = IntPtr.Zero;
            this.Password = IntPtr.Zero;
        }
    }
}
