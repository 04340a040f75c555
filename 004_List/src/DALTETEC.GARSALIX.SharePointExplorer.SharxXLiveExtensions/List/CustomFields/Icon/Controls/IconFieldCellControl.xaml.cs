/*
 * Code-behind for a XAML user control; the constructor only loads its markup through
 * InitializeComponent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.Icon.Controls {
	/// <summary>
	/// Interaction logic for IconFieldCellControl.xaml
	/// </summary>
	public partial class IconFieldCellControl : UserControl {
		public IconFieldCellControl() {
			this.InitializeComponent();
		}
	}
}
