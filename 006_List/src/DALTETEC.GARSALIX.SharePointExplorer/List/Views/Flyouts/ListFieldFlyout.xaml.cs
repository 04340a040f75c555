/*
 * Code-behind for the ListFieldFlyout XAML, whose constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Views.Flyouts
{
    public partial class ListFieldFlyout
    {
        #region Constructors
        public ListFieldFlyout()
        {
            this.InitializeComponent();
        }
        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Both handlers have empty bodies, so the events they handle run no code here.
        /// </summary>
        private void ListFieldFlyout_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Initialized(object sender, System.EventArgs e)
        {

        }
        
        #endregion Event Handlers        
    }
}
