/*
 * Defines two upload models built on UploadItemBase: a file taken from a source file reference
 * with its web service contract, and a folder. Each one sets NameBody before calling
 * TryParseCounterFromNameBody. A folder adds itself to its parent's Children when it is
 * constructed, so building the folders builds the upload tree.
 */
using System.Diagnostics.CodeAnalysis;
using DALTETEC.GARSALIX.SharePoint.WebServices;
using System.IO;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
	public class UploadSharePointItem : UploadItemBase
	{
		#region Constructors

		public UploadSharePointItem(string sourceFileRef, WebServiceContract sourceWebServiceContract,
			string defaultNameBody, string rootFolderUrl, string localPath)
			: base()
		{
			this.SourceFileRef = sourceFileRef;
			this.SourceWebServiceContract = sourceWebServiceContract;

			this.DefaultNameBody = defaultNameBody;

			// GetFullPath resolves a relative reference against the current directory. For
			// example, "docs/report.docx" gives NameBody "report" and Extension ".docx".
			var fullName = Path.GetFullPath(sourceFileRef);
			this.NameBody = Path.GetFileNameWithoutExtension(fullName);
			// Runs after NameBody is assigned, because it reads the name body.
			this.TryParseCounterFromNameBody();
			this.Extension = Path.GetExtension(fullName);

			this.RootFolderUrl = rootFolderUrl;

			this.LocalPath = localPath;
		}

		#endregion
		public string SourceFileRef { get; set; }
		public WebServiceContract SourceWebServiceContract { get; set; }
	}

	public class UploadFolderItem : UploadItemBase
	{
		public UploadFolderItem(string folderPath, string defaultNameBody,
			string rootFolderUrl, IUploadItem parent)
			: base()
		{
			this.IsFolder = true;
			this.Children = new UploadItemCollection();

			// For a path ending in a separator, such as "C:\\docs\\", GetFileName returns an empty
			// string.
			this.NameBody = Path.GetFileName(folderPath);
			this.TryParseCounterFromNameBody();

			this.LocalPath = folderPath;
			this.DefaultNameBody = defaultNameBody;

			this.RootFolderUrl = rootFolderUrl;

			this.Parent = parent;

			// A null parent marks a top-level folder that is attached to no parent.
			if (this.Parent != null)
			{
				this.Parent.Children.Add(this);
			}
		}	
	}
}
