/*
 * View model of the upload dialog, which hands the actual upload work to the
 * UploadSessionViewModel it receives. LoadCommand runs once: it takes a ListViewModel as
 * parameter, builds or reuses an upload context from the list's dialog data, links the session to
 * this dialog, loads the session and switches to the loader view. ShowViewCommand only changes
 * CurrentViewName, which the view uses to pick the screen shown. UnloadCommand unloads the session
 * and then drops it. The remaining properties are bound values with change notifications that the
 * session or view can set. Command failures are caught and logged.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using System.Windows.Input;
using System.Windows;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Loader;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels
{
    public class UploadDialogViewModel : ViewModel
    {
        public UploadDialogViewModel(UploadSessionViewModel session)
        {
            this.Session = session;

            this.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            this.UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);
            this.ShowViewCommand = new Command(ShowViewCommandExecute, ShowViewCommandCanExecute);
        }

        #region ViewModel Properties

        private UploadSessionViewModel session;
        /// <summary>
        /// Cleared by UnloadCommand, so anything reading Session after unloading gets null.
        /// </summary>
        public UploadSessionViewModel Session
        {
            get { return session; }
            set
            {
                if (session != value)
                {
                    session = value;
                    NotifyPropertyChanged("Session");
                }
            }
        }

        /// <summary>
        /// Taken from the list view model on load, so the dialog closes itself with the list's own
        /// close command.
        /// </summary>
        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get { return closeCommand; }
            set
            {
                if (closeCommand != value)
                {
                    closeCommand = value;
                    NotifyPropertyChanged("CloseCommand");
                }
            }
        }

        private object currentViewName;
        /// <summary>
        /// Declared as object, so the != check compares references; setting an equal string held in
        /// a different instance still raises a change notification.
        /// </summary>
        public object CurrentViewName
        {
            get { return currentViewName; }
            set
            {
                if (currentViewName != value)
                {
                    currentViewName = value;
                    NotifyPropertyChanged("CurrentViewName");
                }
            }
        }

        private object title;
        public object Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        private object hiddenTitle;
        public object HiddenTitle
        {
            get { return hiddenTitle; }
            set
            {
                if (hiddenTitle != value)
                {
                    hiddenTitle = value;
                    NotifyPropertyChanged("HiddenTitle");
                }
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    NotifyPropertyChanged("Description");
                }

                // Recomputed on every set, even when the text is unchanged, so HasDescription
                // always matches the current text; whitespace only counts as no description.
                HasDescription = !String.IsNullOrWhiteSpace(description);
            }
        }

        private int progressMinimum;
        public int ProgressMinimum
        {
            get { return progressMinimum; }
            set
            {
                if (progressMinimum != value)
                {
                    progressMinimum = value;
                    NotifyPropertyChanged("ProgressMinimum");
                }
            }
        }

        private int progressMaximum;
        public int ProgressMaximum
        {
            get { return progressMaximum; }
            set
            {
                if (progressMaximum != value)
                {
                    progressMaximum = value;
                    NotifyPropertyChanged("ProgressMaximum");
                }
            }
        }

        private int progressValue;
        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                if (progressValue != value)
                {
                    progressValue = value;
                    NotifyPropertyChanged("ProgressValue");
                }
            }
        }

        /// <summary>
        /// Public field set on load to the ListViewModel passed to LoadCommand.
        /// </summary>
        public IListContext ListContext;

        private bool hasDescription;
        public bool HasDescription
        {
            get { return hasDescription; }
            set
            {
                if (hasDescription != value)
                {
                    hasDescription = value;
                    NotifyPropertyChanged("HasDescription");
                }
            }
        }

        private bool hasProgress;
        public bool HasProgress
        {
            get { return hasProgress; }
            set
            {
                if (hasProgress != value)
                {
                    hasProgress = value;
                    NotifyPropertyChanged("HasProgress");
                }
            }
        }

        #endregion

        private bool LoadCommandCanExecute(object param)
        {
            // Once IsLoaded is set the command is disabled, so the dialog loads only once.
            return IsLoaded == false;
        }

        private void LoadCommandExecute(object param)
        {
            try
            {
                // Set before any other work, so a load that fails part way is not retried.
                IsLoaded = true;

                // A parameter that is not a ListViewModel gives null and fails on the next member
                // access; the exception is only logged.
                ListViewModel listViewModel = param as ListViewModel;
                this.ListContext = listViewModel;

                // Dialog data that already is an upload context is used as is; anything else is
                // wrapped in a new context together with the list.
                IUploadContext uploadContext = listViewModel.DialogData as IUploadContext;
                if (uploadContext == null)
                {
                    uploadContext = new UploadContext();
                    uploadContext.SPList = listViewModel.SPList;
                    uploadContext.Data = listViewModel.DialogData;
                }

                this.Session.UploadContext = uploadContext;
                // Gives the session a back reference so it can update this dialog's title,
                // description and progress.
                this.Session.Dialog = this;
                this.CloseCommand = listViewModel.CloseDialogCommand;

                // The session is loaded before the loader view is shown, so the view starts with
                // the session's context in place.
                if (this.Session.LoadCommand.CanExecute(null))
                {
                    this.Session.LoadCommand.Execute(null);
                }

                if (this.ShowViewCommand.CanExecute(ViewNames.LoaderView))
                {
                    this.ShowViewCommand.Execute(ViewNames.LoaderView);
                }                
            }
            catch (Exception ex)
            {
                DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex.ToString(), Infrastructure.Logging.Category.General, Infrastructure.Logging.Priority.Medium);
            }
        }

        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }

        private void UnloadCommandExecute(object param)
        {
            try
            {
                // The session is unloaded before the reference is released; a second unload finds
                // null and does nothing.
                if (this.Session != null)
                {
                    if (this.Session.UnloadCommand.CanExecute(null))
                    {
                        this.Session.UnloadCommand.Execute(null);
                    }

                    this.Session = null;
                }
            }
            catch (Exception ex)
            {
                DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex.ToString(), Infrastructure.Logging.Category.General, Infrastructure.Logging.Priority.Medium);
            }
        }

        public Command ShowViewCommand { get; private set; }

        private bool ShowViewCommandCanExecute(object param)
        {
            return true;
        }

        private void ShowViewCommandExecute(object param)
        {
            try
            {
                // A non-string parameter becomes null and clears the current view.
                string viewName = param as string;
                CurrentViewName = viewName;
            }
            catch (Exception ex)
            {
                DALTETEC.GARSALIX.Infrastructure.Logging.Logger.Current.Log(ex.ToString(), Infrastructure.Logging.Category.General, Infrastructure.Logging.Priority.Medium);
            }
        }

        /// <summary>
        /// Sets the mouse cursor and ignores any exception, so a cursor failure never interrupts
        /// the upload.
        /// </summary>
        public void SetCursor(Cursor cursor)
        {
            try
            {
                Mouse.SetCursor(cursor);
            }
            catch (Exception)
            {
                //계속 실행
            }
        }
    }
}
