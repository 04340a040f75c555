using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
	/// <summary>
	/// A page separator field.
	/// </summary>
	public class SPFieldPageSeparator : SPField, ISPFieldPageSeparator
	{
		/// <summary>
		/// Initializes a new instance of the SPFieldPageSeparator.
		/// </summary>
		public SPFieldPageSeparator()
		{ 
		}
		/// <summary>
		/// Initializes a new instance of the SPFieldPageSeparator.
		/// </summary>
		public SPFieldPageSeparator(ISPList spList, XmlNode xmlField)
			: base(spList, xmlField)
		{
			// Only the type is set here; all other state comes from the base constructor.
			this.Type = SPFieldType.PageSeparator;
		}
	}
}
