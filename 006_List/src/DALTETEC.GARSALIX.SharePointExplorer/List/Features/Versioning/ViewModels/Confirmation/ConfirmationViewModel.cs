/*
 * Holds the versioning session passed to LoadCommand and, on confirmation, asks that session's
 * dialog to switch to the progress view. LoadCommand has to run before ConfirmVersioningCommand,
 * because the confirm handler reads Session.Dialog and a null Session throws. That exception is
 * only logged. Both commands can always execute, and exceptions in either handler are logged at
 * Debug/High instead of reaching the caller.
 */
using System;
using DALTETEC.GARSALIX.Infrastructure.Core;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.Confirmation
{
    public class ConfirmationViewModel : ViewModel
    {
        #region Fields
        private VersioningSessionViewModel session;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmationViewModel"/> class.
        /// </summary>
        public ConfirmationViewModel()
        {
            LoadCommand = new Command(new Action<object>(LoadCommandExecute), new Predicate<object>(LoadCommandCanExecute));
            ConfirmVersioningCommand = new Command(new Action<object>(ConfirmVersioningCommandExecute), new Predicate<object>(ConfirmVersioningCommandCanExecute));
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Gets or sets the session.
        /// </summary>
        public VersioningSessionViewModel Session
        {
            get { return session; }
            set
            {
                // The equality check keeps a repeated assignment of the same session from raising
                // a second change notification.
                if (session != value)
                {
                    session = value;
                    NotifyPropertyChanged("Session");
                }
            }
        }
        /// <summary>
        /// Gets the confirm versioning command.
        /// </summary>
        public Command ConfirmVersioningCommand { get; private set; }
        #endregion
        #region Private methods
        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }
        private void LoadCommandExecute(object param)
        {
            try
            {
                // The as cast gives null for a parameter of any other type, so a wrong argument
                // clears Session instead of throwing.
                Session = param as VersioningSessionViewModel;
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.High);
            }
        }
        private bool ConfirmVersioningCommandCanExecute(object param)
        {
            return true;
        }
        private void ConfirmVersioningCommandExecute(object param)
        {
            try
            {
                // The dialog is switched only when its ShowViewCommand reports that it can show
                // the progress view name.
                if (Session.Dialog.ShowViewCommand.CanExecute(ViewNames.ProgressView))
                {
                    Session.Dialog.ShowViewCommand.Execute(ViewNames.ProgressView);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.High);
            }
        }
        #endregion
    }
}
