/*
 * Bundles a URL, SharePoint form digest details and credentials as plain settable properties, with
 * no logic.
 */
using System.Net;
using Microsoft.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePoint.Net
{
	public class SPClientContextFormDigest
	{
		public string Url
		{
			get;
			set;
		}

		public FormDigestInfo Info
		{
			get;
			set;
		}

		public ICredentials Credentials
		{
			get;
			set;
		}
	}
}
