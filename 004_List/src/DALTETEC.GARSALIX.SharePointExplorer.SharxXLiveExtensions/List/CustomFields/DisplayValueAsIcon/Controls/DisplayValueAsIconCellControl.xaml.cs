/*
 * Code-behind of a WPF user control whose layout is defined in DisplayValueAsIconCellControl.xaml;
 * it only loads that markup.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DALTETEC.GARSALIX.SharePointExplorer.SharxXLiveExtensions.List.CustomFields.DisplayValueAsIcon.Controls
{
    /// <summary>
    /// Interaction logic for DisplayValueAsIconCellControl.xaml
    /// </summary>
    public partial class DisplayValueAsIconCellControl : UserControl
    {
        public DisplayValueAsIconCellControl()
        {
            // Builds the XAML content; named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
