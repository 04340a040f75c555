/*
 * Exposes a list command that copies hyperlinks for the items selected in the current list view to
 * the clipboard through the injected IClipboardService. The ListViewModel arrives as the command
 * parameter for both the can-execute check and the execute handler. The command therefore only
 * becomes available once a view is selected and that view holds at least one item. Failures are
 * swallowed: can-execute reports false, and execute writes the exception to the logger.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Clipboard
{
    public class CopyHyperlinksFeature : IListFeature
    {
        #region Constructors
        public CopyHyperlinksFeature(IClipboardService clipboardService)
        {
            this.ClipboardService = clipboardService;
            // Both handlers are bound here, so WPF queries CommandCanExecute with the same
            // parameter it later passes to CommandExecute.
            this.Command = new Command(CommandExecute, CommandCanExecute);
        }
        #endregion

        #region Services
        public IClipboardService ClipboardService
        {
            get;
            private set;
        }
        #endregion"

        #region IListFeature

        #region Properties
        public string Id
        {
            get { return "CopyHyperlinksFeature"; }
        }

        public string Title
        {
            get;
            set;
        }

        public ICommand Command
        {
            get;
            private set;
        }
        #endregion
        
        #region Command
        private bool CommandCanExecute(object param)
        {
            // Any exception while reading the view model or its selection lands in the catch below
            // and disables the command instead of escaping into WPF's command handling.
            try
            {
                var listVM = param as ListViewModel;
                if (listVM == null)
                    return false;

                if (listVM.SelectedView == null)
                    return false;

                if (listVM.SelectedView.GetSelectedSPItems().Count == 0)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void CommandExecute(object param)
        {
            try
            {
                var listVM = param as ListViewModel;
                ISPList list = listVM.SPList;

                var selectedItems = listVM.SelectedView.GetSelectedSPItems();
                // The selection is read again at execute time, and an empty selection returns
                // without touching the clipboard.
                if (selectedItems.Count == 0)
                    return;

                this.ClipboardService.CopyHyperlinks(list, selectedItems);
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }
        #endregion        

        #endregion IListFeature
    }
}
