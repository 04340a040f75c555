using System.Windows;
using System.Windows.Controls;

using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Cleaner.ViewModels;

namespace DALTETEC.GARSALIX.Cleaner.Views
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : Window
    {
        private Command closeCommand = null;

        /// <summary>
        /// Initializes the Shell class.
        /// </summary>
        public Shell(ShellViewModel viewModel)
        {
            // The view creates the close command and hands it to the view model, so the view model
            // can close the window without holding a reference to it.
            closeCommand = new Command(CloseCommandExecute);

            ViewModel = viewModel;
            ViewModel.CloseCommand = closeCommand;
            this.DataContext = ViewModel;

            // DataContext is set before InitializeComponent, so bindings resolve against the view
            // model as the XAML loads.
            InitializeComponent();
        }

        private void CloseCommandExecute()
        {
            Close();
        }

        /// <summary>
        /// Gets or sets the shell view model.
        /// </summary>
        public ShellViewModel ViewModel { get; set; }
    }
}
