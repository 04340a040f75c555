/*
 * Drives the view shown when a versioning session hits an issue, offering two ways to continue.
 * LoadCommand receives the session to act on, and the other two commands then work through that
 * session's dialog and item queue. CloseIssueAndTryAgainCommand switches the dialog back to the
 * progress view. IgnoreIssueCommand moves on to a next queued item, or closes the dialog when none
 * remains. Each command logs any exception instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Views.IssueResolver;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.IssueResolver
{
    public class IssueResolverViewModel : ViewModel
    {
        public IssueResolverViewModel()
        {            
            // LoadCommand must run before the other two commands, because both read Session
            // without a null check.
            this.LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            this.CloseIssueAndTryAgainCommand = new Command(CloseIssueAndTryAgainCommandExecute, CloseIssueAndTryAgainCommandCanExecute);
            this.IgnoreIssueCommand = new Command(IgnoreIssueCommandExecute, IgnoreIssueCommandCanExecute);
        }

        private VersioningSessionViewModel session;

        public VersioningSessionViewModel Session
        {
            get
            {
                return this.session;
            }
            set
            {
                if (this.session != value)
                {
                    this.session = value;
                    this.NotifyPropertyChanged("Session");
                }
            }
        }

        public Command CloseIssueAndTryAgainCommand { get; private set; }

        public Command IgnoreIssueCommand { get; private set; }

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// A parameter that is not a VersioningSessionViewModel sets Session to null through the as
        /// cast rather than throwing.
        /// </summary>
        private void LoadCommandExecute(object param)
        {
            try
            {
                this.Session = param as VersioningSessionViewModel;
            }
            catch (Exception e)
            {
                Logger.Current.Log(e.ToString(), Category.Debug, Priority.Medium);
            }
        }

        private bool CloseIssueAndTryAgainCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Only switches the visible view to progress; it does not change CurrentItem, so the same
        /// item is in play again.
        /// </summary>
        private void CloseIssueAndTryAgainCommandExecute(object param)
        {
            try
            {
                if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.ProgressView))
                {
                    this.Session.Dialog.ShowViewCommand.Execute(ViewNames.ProgressView);
                }
            }
            catch (Exception e)
            {
                Logger.Current.Log(e.ToString(), Category.Debug, Priority.Medium);
            }
        }

        private bool IgnoreIssueCommandCanExecute(object param)
        {
            return true;
        }

        private void IgnoreIssueCommandExecute(object param)
        {
            try
            {
                // A null result means no further queued item exists, which decides between
                // continuing and closing.
                VersioningItemViewModel nextQueueItem = this.Session.GetNextItem(this.Session.CurrentItem, 0);
                if (nextQueueItem != null)
                {
                    // The selection step runs only if the progress view can be shown, so the
                    // current item is never advanced without the view switching.
                    if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.ProgressView))
                    {
                        this.Session.SelectNextItem();
                        this.Session.Dialog.ShowViewCommand.Execute(ViewNames.ProgressView);
                    }
                }
                else
                {
                    // Closes the dialog with true when the queue is exhausted.
                    if (this.Session.Dialog.CloseCommand.CanExecute(true))
                    {
                        this.Session.Dialog.CloseCommand.Execute(true);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Current.Log(e.ToString(), Category.Debug, Priority.Medium);
            }
        }
    }
}
