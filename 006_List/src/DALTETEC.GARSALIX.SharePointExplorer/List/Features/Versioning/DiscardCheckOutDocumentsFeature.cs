/*
 * Offers a list command that discards check-outs on the selected documents. The command is enabled
 * only when the parameter is a list view model with a list and a selected view, at least one file
 * is selected, and every selected file is checked out. Running it gathers the checked-out selected
 * files into a versioning context in discard mode, hands that context to the list view model and
 * opens the versioning dialog through the model's show-dialog command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
    public class DiscardCheckOutDocumentsFeature : IListFeature
    {
        public DiscardCheckOutDocumentsFeature()
        {
            this.Command = new Command(CommandExecute, CommandCanExecute);
        }

        #region IListFeature Members

        public String Id
        {
            get { return "DiscardCheckOutDocumentsFeature"; }
        }

        public String Title { get; set; }

        public ICommand Command { get; private set; }

        #endregion

        private Boolean CommandCanExecute(Object param)
        {
            try
            {
                var viewModel = param as ListViewModel;
                if (viewModel == null)
                    return false;

                if (viewModel.SPList == null)
                    return false;

                if (viewModel.SelectedView == null)
                    return false;

                // Stays true only while each selected file checked so far is checked out; the
                // first checked-in file sets it false and ends the loop.
                var isCheckedInFile = true;

                var selectedSPFiles = viewModel.SelectedView.GetSelectedSPFiles();
                // If no file is selected, this feature can not be executed.
                if (selectedSPFiles.Count == 0)
                    return false;

                // All selected files must be checked out in order to this feature is execute.
                foreach (var spFile in selectedSPFiles)
                {
                    if (spFile.CheckedOut == false)
                    {
                        isCheckedInFile = false;
                        break;
                    }
                }

                if (!isCheckedInFile)
                    return false;

                return true;
            }
            catch
            {
                // Any failure while inspecting the selection disables the command instead of
                // propagating.
                return false;
            }
        }

        private void CommandExecute(Object param)
        {
            try
            {
                var viewModel = param as ListViewModel;

                var spItems = new SPItemCollection();
                var selectedSPFiles = viewModel.SelectedView.GetSelectedSPFiles();
                // The selection is read and filtered again at run time, so only files still
                // checked out reach the dialog, even if the selection changed after the enable
                // check.
                foreach (var selectedSPFile in selectedSPFiles)
                {
                    if (selectedSPFile.CheckedOut == true)
                    {
                        spItems.Add(selectedSPFile);
                    }
                }

                // Create the context data to show in the dialog.
                var versioningContext = new VersioningContext()
                {
                    Mode = VersioningMode.DiscardCheckOut,
                    SPList = viewModel.SPList,
                    SPItems = spItems
                };

                // DialogData is set only when the dialog can be shown, and before Execute, so the
                // dialog opens with this context already in place.
                if (viewModel.ShowDialogCommand.CanExecute(ViewNames.VersioningDialog))
                {
                    viewModel.DialogData = versioningContext;
                    viewModel.ShowDialogCommand.Execute(ViewNames.VersioningDialog);
                }
            }
            catch (Exception ex)
            {
                // Errors, including a parameter that is not a list view model, are logged at high
                // priority and the command ends without showing a dialog.
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }
    }
}
