/*
 * Backs a dialog that lists a list's content types and starts creating an item of the chosen type.
 * LoadCommand reuses the content types cached on the ListViewModel, or when none are cached runs
 * an async load through the list service and stores the result in ContentTypes and in that cache.
 * Choosing a document content type closes the dialog and creates a new document from its template
 * through a SharePoint.OpenDocuments COM object. Any other type opens a FormDialog on the list's
 * new-item form for that content type. The List property must be set before any command runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using System.Windows;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.Views;
using System.Reflection;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms.ViewModels
{
    public class SelectContentTypeDialogViewModel : ViewModel
    {
        public SelectContentTypeDialogViewModel()
        {
            LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            LoadContentTypesCommand = new AsyncCommand(LoadContentTypesCommandExecute, LoadContentTypesCommandCanExecute, LoadContentTypesCommandOnError);
            UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);

            SelectContentTypeCommand = new Command(SelectContentTypeCommandExecute, SelectContentTypeCommandCanExecute);
        }

        /// <summary>
        /// Supplies the SPList, list service, cancellation token, content type cache, and the show
        /// and close dialog commands used by this view model.
        /// </summary>
        public ListViewModel List { get; set; }

        private ItemsSource<ContentTypeViewModel> contentTypes;
        public ItemsSource<ContentTypeViewModel> ContentTypes
        {
            get { return this.contentTypes; }
            set
            {
                if (this.contentTypes != value)
                {
                    this.contentTypes = value;
                    NotifyPropertyChanged("ContentTypes");
                }
            }
        }

        public AsyncCommand LoadContentTypesCommand { get; private set; }

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }
        /// <summary>
        /// A non-null cache is reused even when it is empty. IsBusy is set here and cleared by the
        /// async command's completion or error handler.
        /// </summary>
        private void LoadCommandExecute(object param)
        {
            try
            {

                // Check local cache first
                if (this.List.ContentTypes != null)
                {
                    // Reuse this list items
                    ContentTypes = this.List.ContentTypes;
                }

                else if (LoadContentTypesCommand.CanExecute(null))
                {
                    // Load content types
                    IsBusy = true;
                    LoadContentTypesCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }


        private bool LoadContentTypesCommandCanExecute(object param)
        {
            return true;
        }
        /// <summary>
        /// The list service's task goes to OnCompleted, which passes its result to
        /// LoadContentTypesCommandOnExecuted.
        /// </summary>
        private void LoadContentTypesCommandExecute(object param)
        {
            LoadContentTypesCommand.OnCompleted<ISPContentTypeCollection>(LoadContentTypesCommandOnExecuted,
                this.List.SPListService.LoadContentTypes(this.List.SPList, this.List.CancellationTokenSource.Token));
        }
        /// <summary>
        /// A null collection leaves both ContentTypes and the cache unchanged; IsBusy is cleared in
        /// every case, after the catch.
        /// </summary>
        private void LoadContentTypesCommandOnExecuted(ISPContentTypeCollection spContentTypes)
        {
            try
            {
                if (spContentTypes != null)
                {
                    var contentTypes = new ItemsSource<ContentTypeViewModel>();
                    foreach (ISPContentType spContentType in spContentTypes)
                    {
                        contentTypes.Add(
                            new ContentTypeViewModel(spContentType));
                    }

                    // Storing the result on the list lets later opens of this dialog reuse it
                    // without another load.
                    this.List.ContentTypes = contentTypes;
                    ContentTypes = contentTypes;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            IsBusy = false;
        }
        /// <summary>
        /// Only the busy flag is reset here; the error is not logged and ContentTypes keeps its
        /// previous value.
        /// </summary>
        private void LoadContentTypesCommandOnError(Exception error)
        {
            IsBusy = false;
        }


        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }
        public void UnloadCommandExecute(object param)
        {
        }



        public Command CloseCommand { get; set; }

        public Command SelectContentTypeCommand { get; private set; }

        private bool SelectContentTypeCommandCanExecute(object param)
        {
            return true;
        }
        /// <summary>
        /// A parameter that is not a ContentTypeViewModel is ignored. For non-document types, the
        /// FormDialog closes through the list's CloseDialogCommand and is shown only if
        /// ShowDialogCommand accepts it.
        /// </summary>
        private void SelectContentTypeCommandExecute(object param)
        {
            try
            {
                ContentTypeViewModel contentType = param as ContentTypeViewModel;
                if (contentType != null)
                {
                    if (contentType.SPContentType.IsDocumentContentType)
                    {
                        // Close dialog
                        this.List.CloseDialogCommand.Execute(null);
                        // Create Document
                        NewDocument(contentType.SPContentType);
                    }
                    else
                    {
                        FormDialog dialog = ServiceLocator.Current.GetInstance<FormDialog>();

                        FormInfo formInfo = new FormInfo(this.List.SPList, FormType.New);
                        // ContentTypeId is added to the new-form URL so the form opens for the
                        // chosen content type.
                        formInfo.UrlParameters.Add("ContentTypeId", contentType.Id);
                        dialog.ViewModel.FormInfo = new DialogPageInfo()
                        {
                            Url = formInfo.BuildUrl() + "&isdlg=1",
                            SPList = this.List.SPList
                        };
                        dialog.ViewModel.Title = contentType.Description;
                        dialog.ViewModel.CloseCommand = this.List.CloseDialogCommand;

                        if (this.List.ShowDialogCommand.CanExecute(dialog))
                        {
                            this.List.ShowDialogCommand.Execute(dialog);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// CreateNewDocument is invoked late-bound on the COM object, with the template URL and the
        /// library URL. Failures are logged, and if the COM type was found, its full name is shown
        /// in a message box.
        /// </summary>
        private void NewDocument(ISPContentType spContentType)
        {
            Type activeXType = null;

            try
            {
                // The template is resolved against the list URL: a rooted path such as
                // /site/Lib/Forms/t.dotx keeps only the scheme and host, while a relative path
                // replaces the list URL's last segment unless that URL ends with a slash.
                string templateUrl = new Uri(new Uri(this.List.SPList.AbsoluteUrl), spContentType.DocumentTemplate).OriginalString;
                string libraryUrl = this.List.SPList.AbsoluteUrl;

                // SharePoint.OpenDocuments.4 = SharePoint Foundation 2010 and Windows Sharepoint Services 3.0
                // SharePoint.OpenDocuments.3 = Windows SharePoint Services V3
                activeXType = GetOpenDocumentsActiveXType();

                if (activeXType != null)
                {
                    var instance = Activator.CreateInstance(activeXType);
                    object[] args = new object[] { templateUrl, libraryUrl };
                    activeXType.InvokeMember("CreateNewDocument",
                        BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                        null, instance, args);
                }
                else
                {
                    // This throw is caught below and logged; because activeXType is null, no
                    // message box is shown.
                    throw new Exception("Cannot resolve SharePoint.OpenDocuments ActiveX");
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
                if (activeXType != null)
                {
                    MessageBox.Show(activeXType.FullName.ToString());
                }
            }
        }
        /// <summary>
        /// Tries the ProgIDs from version 5 down to version 1 and returns the first one registered,
        /// or null if none is; Type.GetTypeFromProgID returns null rather than throwing for an
        /// unknown ProgID.
        /// </summary>
        private Type GetOpenDocumentsActiveXType()
        {
            Type result = null;

            // SharePoint.OpenDocuments V5 = SharePoint Online
            result = Type.GetTypeFromProgID("SharePoint.OpenDocuments.5");
            if (result == null)
            {
                // SharePoint.OpenDocuments V4 = SharePoint Foundation 2010 and Windows Sharepoint Services 3.0
                result = Type.GetTypeFromProgID("SharePoint.OpenDocuments.4");
            }

            if (result == null)
            {
                // SharePoint.OpenDocuments V3 = Windows SharePoint Services V3
                result = Type.GetTypeFromProgID("SharePoint.OpenDocuments.3");
            }

            if (result == null)
            {
                // SharePoint.OpenDocuments V2
                result = Type.GetTypeFromProgID("SharePoint.OpenDocuments.2");
            }

            if (result == null)
            {
                // SharePoint.OpenDocuments V1
                result = Type.GetTypeFromProgID("SharePoint.OpenDocuments.1");
            }

            return result;
        }
    }
}
