/*
 * Exposes a list command that hands the files selected in a document library view to the injected
 * IEmailService for emailing. The ListViewModel arrives as the command parameter. Can-execute
 * requires a list that is a document library, a selected view and at least one selected file, and
 * it reports false on any exception. The execute handler reads the files again, returns on an
 * empty selection and logs any exception instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Outlook.Utilities;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Download;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Email
{
    public sealed class EmailDocumentsFeature : IListFeature
    {
        #region Constructors
        public EmailDocumentsFeature(IEmailService emailService)
        {
            this.EmailService = emailService;
            this.Command = new Command(CommandExecute, CommandCanExecute);
        }
        #endregion

        #region Services
        public IEmailService EmailService
        {
            get;
            private set;
        }
        #endregion"
        
        #region IListFeature

        #region Properties
        public string Id
        {
            get { return "EmailDocumentsFeature"; }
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
            try
            {
                var listVM = param as ListViewModel;
                if (listVM == null)
                    return false;
                
                if (listVM.SPList == null)
                    return false;
                
                // Ordinary lists keep the command disabled even when rows are selected in them.
                if (!listVM.SPList.IsDocumentLibrary)
                    return false;                
                
                if (listVM.SelectedView == null)
                    return false;

                // Counts selected files rather than selected items, unlike the hyperlink copy
                // command, which uses GetSelectedSPItems.
                if (listVM.SelectedView.GetSelectedSPFiles().Count == 0)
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
                // A parameter that is not a ListViewModel leaves listVM null; the resulting
                // exception is caught and logged below.
                var listVM = param as ListViewModel;
                ISPList list = listVM.SPList;

                var selectedFiles = listVM.SelectedView.GetSelectedSPFiles();
                if (selectedFiles.Count == 0)
                    return;

                this.EmailService.EmailDocuments(list, selectedFiles);                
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
