using System;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels.CommentsEditor
{
    /// <summary>
    /// The check-in comments editor: the comment, whether the new version is major or minor and whether the documents
    /// stay checked out. Confirming builds the session's check-in source item and goes on with the progress view.
    /// </summary>
    public class CommentsEditorViewModel : ViewModel
    {
        #region Fields
        private VersioningSessionViewModel session;
        private string comment;
        /// <summary>
        /// The default is major, which also applies when the list does not enable minor versions.
        /// </summary>
        private bool isMajorVersion = true;
        private bool keepCheckedOut;
        private bool canSelectVersionType;
        #endregion

        #region Constructors
        public CommentsEditorViewModel()
        {
            LoadCommand = new Command(new Action<object>(LoadCommandExecute), new Predicate<object>(LoadCommandCanExecute));
            CheckInCommand = new Command(new Action<object>(CheckInCommandExecute), new Predicate<object>(CheckInCommandCanExecute));
            CancelCommand = new Command(new Action<object>(CancelCommandExecute), new Predicate<object>(CancelCommandCanExecute));
        }
        #endregion

        #region Public properties
        public VersioningSessionViewModel Session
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
        /// Gets or sets the check-in comment.
        /// </summary>
        public string Comment
        {
            get { return comment; }
            set
            {
                if (comment != value)
                {
                    comment = value;
                    NotifyPropertyChanged("Comment");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether a major version is checked in (otherwise a minor one).
        /// </summary>
        public bool IsMajorVersion
        {
            get { return isMajorVersion; }
            set
            {
                if (isMajorVersion != value)
                {
                    isMajorVersion = value;
                    NotifyPropertyChanged("IsMajorVersion");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the documents are checked out again after the check-in.
        /// </summary>
        public bool KeepCheckedOut
        {
            get { return keepCheckedOut; }
            set
            {
                if (keepCheckedOut != value)
                {
                    keepCheckedOut = value;
                    NotifyPropertyChanged("KeepCheckedOut");
                }
            }
        }

        /// <summary>
        /// Gets whether the list keeps minor versions, so that the version type can be chosen.
        /// </summary>
        public bool CanSelectVersionType
        {
            get { return canSelectVersionType; }
            private set
            {
                if (canSelectVersionType != value)
                {
                    canSelectVersionType = value;
                    NotifyPropertyChanged("CanSelectVersionType");
                }
            }
        }

        public Command CheckInCommand { get; private set; }

        public Command CancelCommand { get; private set; }
        #endregion

        #region Private methods
        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Takes the session; the comment and version type start from the first document's current version.
        /// </summary>
        private void LoadCommandExecute(object param)
        {
            try
            {
                Session = param as VersioningSessionViewModel;
                if (Session == null)
                {
                    return;
                }

                // A minor version can be chosen only when the list enables minor versions.
                // Otherwise IsMajorVersion is forced to true.
                CanSelectVersionType = Session.VersioningContext != null && Session.VersioningContext.SPList != null && Session.VersioningContext.SPList.EnableMinorVersion;
                IsMajorVersion = !CanSelectVersionType;

                if (Session.Items != null && Session.Items.Count > 0)
                {
                    IVersioningItem firstItem = Session.Items[0].VersioningItem;
                    Comment = firstItem.VersionComment;

                    Version version;
                    // The type is prefilled from the first item's current version: "2.3" selects
                    // minor and "2.0" selects major. An unparsable or empty number leaves the
                    // value from the line above.
                    if (CanSelectVersionType && Version.TryParse(firstItem.VersionNumber, out version))
                    {
                        IsMajorVersion = version.Minor == 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.High);
            }
        }

        private bool CheckInCommandCanExecute(object param)
        {
            return Session != null;
        }

        /// <summary>
        /// Sets the check-in source item (comment, version type as "1.0" or "0.1", keep checked out as the item's
        /// CheckedOut flag, as the versioning service reads them) and shows the progress view.
        /// </summary>
        private void CheckInCommandExecute(object param)
        {
            try
            {
                // The detached SPItem is never saved. Its CheckedOut flag only tells
                // VersioningService.CheckIn to check the documents out again afterwards.
                var sourceSPItem = new SPItem { CheckedOut = KeepCheckedOut };
                // CheckIn looks only at whether the minor part is non-zero, so "1.0" and "0.1"
                // stand for major and minor. A null comment is sent as an empty string.
                var sourceItem = new VersioningItem(sourceSPItem, IsMajorVersion ? "1.0" : "0.1", Comment ?? String.Empty);

                Session.CheckInSourceItem = new VersioningItemViewModel(sourceItem);

                // GetNextItem is called only when no item is current yet, so an item that is
                // already current is kept.
                if (Session.CurrentItem == null)
                {
                    Session.CurrentItem = Session.GetNextItem(null, 0);
                }

                if (Session.Dialog.ShowViewCommand.CanExecute(ViewNames.ProgressView))
                {
                    Session.Dialog.ShowViewCommand.Execute(ViewNames.ProgressView);
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged and the view stays open without moving to progress.
                Logger.Current.Log(ex.ToString(), Category.Debug, Priority.High);
            }
        }

        private bool CancelCommandCanExecute(object param)
        {
            return Session != null && Session.Dialog != null && Session.Dialog.CloseCommand != null;
        }

        private void CancelCommandExecute(object param)
        {
            // CancelCommandCanExecute guarantees that Session, Dialog and CloseCommand are
            // non-null before this runs.
            if (Session.Dialog.CloseCommand.CanExecute(true))
            {
                Session.Dialog.CloseCommand.Execute(true);
            }
        }
        #endregion
    }
}
