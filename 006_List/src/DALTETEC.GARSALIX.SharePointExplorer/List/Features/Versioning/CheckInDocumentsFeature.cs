/*
 * List feature that checks in documents through a command bound to a list view model. The command
 * is enabled only when a list and a view are present, at least one file is selected and every
 * selected file is checked out. Running it gathers the checked-out selected files into a
 * versioning context in check-in mode and opens the versioning dialog with that context as its
 * dialog data. Any failure is logged, never thrown.
 */
using System;
using System.Windows.Input;
using DALTETEC.GARSALIX.SharePoint.Client;
using System.ComponentModel.Composition;
using System.Resources;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    public class CheckInDocumentsFeature : IListFeature
    {
        #region Constructor

        public CheckInDocumentsFeature()
        {
            // Both delegates receive the command parameter, which is expected to be the
            // ListViewModel.
            this.Command = new Command(this.CommandExecute, this.CommandCanExecute);
        }

        #endregion

        #region IAction Member

        /// <summary>
        /// A fixed identifier, the same for every instance.
        /// </summary>
        public string Id
        {
            get { return "CheckInDocumentsFeature"; }
        }

        public string Title { get; set; }

        public ICommand Command { get; private set; }

        #endregion

        #region Command Binding

        /// <summary>
        /// Indicates whether files are selected and all of them are checked out.
        /// </summary>
        /// <returns></returns>
        private bool CommandCanExecute(object param)
        {
            // Every missing piece, and any exception, disables the command instead of throwing.
            try
            {
                ListViewModel listViewModel = param as ListViewModel;

                if (listViewModel == null)
                    return false;

                if (listViewModel.SPList == null)
                    return false;

                if (listViewModel.SelectedView == null)
                    return false;

                var documentsCheckedOut = true;
                var selectedItems = listViewModel.SelectedView.GetSelectedSPFiles();

                // An empty selection disables the command, so check-in never runs with nothing
                // selected.
                if (selectedItems.Count == 0)
                    return false;

                foreach (var item in selectedItems)
                {
                    // A single file that is not checked out is enough to disable the command. With
                    // three files where only the second is not checked out, the loop stops at the
                    // second file.
                    if (!item.CheckedOut)
                    {
                        documentsCheckedOut = false;
                        break;
                    }
                }

                if (!documentsCheckedOut)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the check-in dialog.
        /// </summary>
        /// <param name="param"></param>
        private void CommandExecute(object param)
        {
            try
            {
                ListViewModel listViewModel = param as ListViewModel;

                // The selection is filtered again here, so only checked-out files reach the dialog
                // even if the selection changed after the last can-execute check.
                SPItemCollection spFiles = new SPItemCollection();

                var selectedFiles = listViewModel.SelectedView.GetSelectedSPFiles();

                foreach (ISPItem file in selectedFiles)
                {
                    if (file.CheckedOut)
                    {
                        spFiles.Add(file);
                    }
                }

                var context = new Models.VersioningContext()
                {
                    Mode = VersioningMode.CheckIn,
                    SPList = listViewModel.SPList,
                    SPItems = spFiles
                };

                // DialogData is assigned only when the dialog can be shown, so the view model's
                // dialog data is left unchanged when no dialog opens.
                if (listViewModel.ShowDialogCommand.CanExecute(ViewNames.VersioningDialog))
                {
                    listViewModel.DialogData = context;
                    listViewModel.ShowDialogCommand.Execute(ViewNames.VersioningDialog);
                }
            }
            catch (Exception ex)
            {
                // A null or non-ListViewModel parameter also ends up here as an exception, which
                // is logged at high priority.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        #endregion
    }
}
