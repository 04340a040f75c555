/*
 * Provides a list feature whose command opens the delete dialog for a list. The command is enabled
 * only when its parameter is a ListViewModel whose selected view has at least one selected
 * SharePoint item. Running it asks that list's ShowDialogCommand to show the dialog named by the
 * DeleteDialog type's full name, and any exception is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete
{
    public class DeleteFeature : IListFeature
    {
        public DeleteFeature()
        {
            Command = new Command(CommandExecute, CommandCanExecute);
        }




        public string Id
        {
            get { return "DeleteItemsFeature"; }
        }
        public string Title { get; set; }



        public ICommand Command { get; private set; }
        /// <summary>
        /// Any exception while reading the view or its selection, for example from
        /// GetSelectedSPItems, is swallowed and reported as not executable.
        /// </summary>
        private bool CommandCanExecute(object param)
        {
            try
            {
                ListViewModel listView = param as ListViewModel;
                if (listView == null) { return false; }

                ViewViewModel view = listView.SelectedView;
                if (view == null) { return false; }

                var selectedItems = view.GetSelectedSPItems();
                if (selectedItems.Count == 0) { return false; }

                return true;
            }
            catch
            {
            }
            return false;
        }
        private void CommandExecute(object param)
        {
            try
            {
                // Execution depends on CanExecute having accepted the parameter; if it is not a
                // ListViewModel, the exception that follows is caught and logged below.
                ListViewModel listView = param as ListViewModel;

                // The dialog is identified by the full name of the DeleteDialog type, and that
                // string is the parameter passed to ShowDialogCommand.
                string dialogViewId = typeof(DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Views.DeleteDialog).FullName;
                if (listView.ShowDialogCommand.CanExecute(dialogViewId))
                {
                    listView.ShowDialogCommand.Execute(dialogViewId);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

    }
}
