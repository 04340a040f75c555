/*
 * Handles the file-name link fields whose StaticName is LinkFilename or LinkFilenameNoMenu,
 * treating them as computed fields. The static check compares the StaticName attribute of the
 * field XML against those two names. For files, the display value is the raw name without its
 * extension; folders and null values pass through unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Fields
{
	public class LinkFilenameField : SPField, ISPFieldComputed
	{
		public LinkFilenameField(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
		{
			this.Type = SPFieldType.Computed;
		}

		/// <summary>
		/// The names are compared ignoring case. A missing attribute or any exception, such as a
		/// null node, gives false.
		/// </summary>
		public static bool CheckIfFieldIsLinkFilenameField(ISPList spList, XmlNode xmlField)
		{
			bool result = false;

			try
			{

				var attribute = xmlField.Attributes["StaticName"];
				if (attribute != null)
				{
					var staticName = attribute.Value;
					if (staticName != null)
					{
						if (string.Equals(staticName, "LinkFilename", StringComparison.InvariantCultureIgnoreCase))
						{
							result = true;
						}
						else if (string.Equals(staticName, "LinkFilenameNoMenu", StringComparison.InvariantCultureIgnoreCase))
						{
							result = true;
						}
					}
				}
			}
			catch
			{
				result = false;
			}

			return result;
		}

        public override object GetDisplayValue(ISPList spList, ISPView spView, ISPItem spItem, object rawValue)
        {
            if (rawValue != null && !spItem.IsFolder)
            {
                // For example, "Report.v2.docx" becomes "Report.v2", since only the last extension
                // is removed.
                return this.GetDisplayFileName(rawValue.ToString());
            }

            return rawValue;
        }

		#region Private Methods

        private string GetDisplayFileName(string name)
        {
            try
            {
                return System.IO.Path.GetFileNameWithoutExtension(name);
                
            }
            catch (Exception)
            {
                // If the path call throws, the name is shown exactly as it came in.
                return name;
            }
        }

		#endregion
	}
}
