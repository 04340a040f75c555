/*
 * Holds what an upload works against: a list, an item or its id, a flag to fetch the last created
 * item, and free-form data.
 */
using System;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
	public class UploadContext : IUploadContext
	{
		public ISPList SPList { get; set; }

		public ISPItem SPItem { get; set; }

		public string SPItemId { get; set; }

		public bool GetLastCreatedSPItem { get; set; }

		public Object Data { get; set; }
	}
}
