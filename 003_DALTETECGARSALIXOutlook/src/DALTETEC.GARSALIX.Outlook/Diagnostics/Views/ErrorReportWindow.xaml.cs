using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Controls;

namespace DALTETEC.GARSALIX.Outlook.Diagnostics.Views
{
    /// <summary>
    /// ErrorReportWindow.xaml
    /// </summary>
    public partial class ErrorReportWindow : System.Windows.Window
    {
        #region Fields

        private Command closeCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorReportWindow" /> class.
        /// </summary>
        public ErrorReportWindow(ViewModels.ErrorReportWindowViewModel viewModel)
        {
            // The command is created and handed to the view model before DataContext is set and
            // InitializeComponent runs. That way, bindings to CloseCommand already find it on
            // their first evaluation.
            this.closeCommand = new Command(this.CloseCommandExecute);

            this.ViewModel = viewModel;
            this.ViewModel.CloseCommand = this.closeCommand;

            this.DataContext = this.ViewModel;

            // This runs last, so the XAML loads against a DataContext that is already in place.
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the View Model instance.
        /// </summary>
        public ViewModels.ErrorReportWindowViewModel ViewModel { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the CloseCommand.
        /// </summary>
        /// <param name="param">Command parameter.</param>
        private void CloseCommandExecute(object param)
        {
            // Closing the window is the only effect of CloseCommand.
            this.Close();
        }

        #endregion
    }
}
