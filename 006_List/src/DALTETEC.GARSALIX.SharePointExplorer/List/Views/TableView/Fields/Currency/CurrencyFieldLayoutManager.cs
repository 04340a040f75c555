/*
 * Layout manager for currency columns. Its width method passes every argument to
 * FieldLayoutManager unchanged, so currency columns get the width and handled flag that the base
 * computes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.TableView.Fields.Currency
{
	public class CurrencyFieldLayoutManager : FieldLayoutManager
	{
		#region Constructors

		public CurrencyFieldLayoutManager() : base()
		{
		}

		#endregion


		#region FieldLayoutManager OverRidden Members

		public override void GetDesiredTableViewColumnWidth(IViewContext viewContext, IFieldContext fieldContext,
			double minWidth, double maxWidth, out double desiredWidth, out bool handled)
		{
			// Both out values come straight from the base.
			base.GetDesiredTableViewColumnWidth(viewContext, fieldContext, minWidth, maxWidth,
				out desiredWidth, out handled);
			
		}

		#endregion
	}
}
