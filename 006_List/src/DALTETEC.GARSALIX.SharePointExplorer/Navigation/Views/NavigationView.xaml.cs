using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views
{
    /// <summary>
    /// The explorer's shell in the task pane: the navigation tree of saved links, groups, sites, lists and folders,
    /// and the navigation dialogs over it.
    /// </summary>
    public partial class NavigationView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationView"/> class.
        /// </summary>
        public NavigationView(NavigationViewModel viewModel)
        {
            this.ViewModel = viewModel;
            // The DataContext is set before InitializeComponent so the XAML bindings find the view
            // model as they are built.
            this.DataContext = this.ViewModel;
            this.InitializeComponent();

            // Subscribed after InitializeComponent because the handler uses PART_DialogHost, which
            // exists only then.
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public NavigationViewModel ViewModel { get; private set; }

        /// <summary>
        /// Shows the dialog named by <see cref="NavigationViewModel.DialogName"/> (the full name of a registered view) and
        /// loads its view model with the navigation, from which it reads the dialog data; unloads the previous one.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of DialogName swaps the dialog. Every other property is ignored.
            if (e.PropertyName != "DialogName")
            {
                return;
            }

            try
            {
                // The old dialog is removed from the host before its view model is unloaded, so it
                // is never unloaded while still shown.
                FrameworkElement oldDialog = this.PART_DialogHost.Content as FrameworkElement;
                if (oldDialog != null)
                {
                    this.PART_DialogHost.Content = null;
                    ExecuteCommand(oldDialog.DataContext, false, null);
                }

                // A null DialogName only closes the current dialog.
                if (this.ViewModel.DialogName != null)
                {
                    // A name that is not registered, or that resolves to something other than a
                    // FrameworkElement, shows no dialog. A locator exception is logged below.
                    FrameworkElement dialog = ServiceLocator.Current.GetInstance<object>(this.ViewModel.DialogName.ToString()) as FrameworkElement;
                    if (dialog != null)
                    {
                        this.PART_DialogHost.Content = dialog;
                        // The dialog's view model gets this navigation as its Load parameter, for
                        // example so it can close itself through CloseDialogCommand.
                        ExecuteCommand(dialog.DataContext, true, this.ViewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Shows the rename dialog for the selected link.
        /// </summary>
        private void RenameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The parameter list holds, in order, the view name and then the selected item.
            var parameters = new List<object> { ViewNames.RenameLinkView, this.ViewModel.SelectedItem };
            if (this.ViewModel.ShowDialogCommand.CanExecute(parameters))
            {
                this.ViewModel.ShowDialogCommand.Execute(parameters);
            }
        }

        /// <summary>
        /// Runs LoadCommand or UnloadCommand with param. It does nothing when the DataContext is
        /// not a ViewModel, the command is null, or CanExecute is false.
        /// </summary>
        private static void ExecuteCommand(object dialogViewModel, bool load, object param)
        {
            ViewModel viewModel = dialogViewModel as ViewModel;
            if (viewModel != null)
            {
                var command = load ? viewModel.LoadCommand : viewModel.UnloadCommand;
                if (command != null && command.CanExecute(param))
                {
                    command.Execute(param);
                }
            }
        }
    }
}
