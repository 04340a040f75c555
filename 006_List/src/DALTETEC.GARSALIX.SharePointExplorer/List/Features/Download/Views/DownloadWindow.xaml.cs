/*
 * Code-behind for the download window. The injected view model is stored, given this window's
 * close command and set as DataContext, all before InitializeComponent, so the bindings find it
 * when the window loads.
 */
using System;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.ViewModels;
namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download.Views
{
    /// <summary>
    /// Interaction logic for DownloadWindow.xaml
    /// </summary>
    public partial class DownloadWindow : Window
    {
        private Command closeCommand;

        public DownloadWindow(DownloadWindowViewModel viewModel)
        {
            this.closeCommand = new Command(this.CloseCommandExecute);
            this.ViewModel = viewModel;
            this.ViewModel.CloseCommand = this.closeCommand;
            this.DataContext = this.ViewModel;
            
            this.InitializeComponent();
        }

        public DownloadWindowViewModel ViewModel { get; private set; }

        /// <summary>
        /// Closing is handed to TimedAction with a 500 ms delay instead of happening at once when
        /// the view model runs CloseCommand.
        /// </summary>
        private void CloseCommandExecute()
        {
            TimedAction.ExecuteWithDelay(() =>
            {
                this.Close();
            }, TimeSpan.FromMilliseconds(500));
        }
    }
}
