/*
 * Fills a list view with the recent documents the list service returns for the web service URL of
 * the list's navigation. Load marks the view selected, creates a fresh cancellation source and
 * memory cache, and starts the async load. Its background part fetches the documents and passes
 * the collection to LoadItemsCommandOnExecuted. That handler adds one RecentDocumentsItemViewModel
 * per document while the view is suspended. Unload cancels and disposes the cancellation source,
 * empties Items and Selection, and disposes the cache. SelectAllItemsCommand toggles between
 * clearing the selection and selecting every non-group row.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using DALTETEC.GARSALIX.Infrastructure.Diagnostics;
using DALTETEC.GARSALIX.Infrastructure.IO;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Fields;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels
{
    public class RecentDocumentsViewViewModel : ViewViewModel
    {
        /// <summary>
        /// Passes null as the base constructor's first argument and the recent-documents list as
        /// its second, then assigns the four commands to the handlers below.
        /// </summary>
        public RecentDocumentsViewViewModel(RecentDocumentsListViewModel list)
            : base(null, list)
        {
            this.LoadCommand = new Command(LoadCommandExecute);
            this.UnloadCommand = new Command(UnloadCommandExecute);
            // The load work runs with ApartmentState.STA and reports failures to
            // LoadItemsCommandOnError.
            this.LoadItemsCommand = new AsyncCommand(LoadItemsCommandExecute, LoadItemsCommandCanExecute, LoadItemsCommandOnError, ApartmentState.STA);
            this.SelectAllItemsCommand = new Command(SelectAllItemsCommandExecute);
        }

        private void LoadCommandExecute()
        {
            this.IsSelected = true;

            // A new source is made on each load; UnloadCommandExecute cancels and disposes it.
            this.ResourceProviderCancellationTokenSource = new System.Threading.CancellationTokenSource();
            // A fresh Guid gives each load's cache a unique name.
            this.Cache = new MemoryCache(Guid.NewGuid().ToString());

            if (this.LoadItemsCommand.CanExecute(null))
            {
                // IsBusy stays true until LoadItemsCommandOnExecuted or LoadItemsCommandOnError
                // clears it.
                this.IsBusy = true;

                this.Clear(true, true, true, false, false, false, true);
                this.LoadItemsCommand.Execute();
            }
        }

        private void UnloadCommandExecute()
        {
            try
            {
                this.IsSelected = false;

                if (this.ResourceProviderCancellationTokenSource != null)
                {
                    this.ResourceProviderCancellationTokenSource.Cancel();
                    this.ResourceProviderCancellationTokenSource.Dispose();
                    this.ResourceProviderCancellationTokenSource = null;
                }

                if (this.Items != null)
                {
                    this.Items.Clear();
                }

                if (this.Selection != null)
                {
                    this.Selection.Clear();
                }

                // Only a MemoryCache is disposed, which is the type LoadCommandExecute creates.
                var memoryCache = this.Cache as MemoryCache;

                if (memoryCache != null)
                {
                    memoryCache.Dispose();
                    memoryCache = null;
                }
            }
            catch (Exception error)
            {
                Logger.Current.Log(error.ToString(), Category.General, Priority.Highest);
            }

            // Placed after the catch, so the view is marked unloaded even when cleanup throws.
            this.IsLoaded = false;
        }

        /// <summary>
        /// The LoadItemsCommand CanExecuteHandler.
        /// </summary>
        /// <param name="param">A <see cref="System.Object"/> that represents the command parameter.</param>
        private bool LoadItemsCommandCanExecute(Object param)
        {
            // Always true, so LoadCommandExecute always starts a load.
            return true;
        }

        /// <summary>
        /// The LoadItemsCommand ExecuteHandler.
        /// </summary>
        /// <param name="param">A <see cref="System.Object"/> that represents the command parameter.</param>
        private void LoadItemsCommandExecute(Object param)
        {
            var command = this.LoadItemsCommand;
            var list = this.List;
            var listNavigation = list.Navigation;
            var webServiceContract = listNavigation.WebServiceContract;
            var webServiceUrl = webServiceContract.ServiceUrl;
            // The token comes from the list's cancellation source, not from the view's
            // ResourceProviderCancellationTokenSource.
            var cancellationToken = list.CancellationTokenSource.Token;

            using (var monitoredScope = new PerformanceMonitoredScope("ViewViewModel.LoadItemsCommandExecute"))
            {
                // The temp folder is created on the first load only and reused after that.
                if (String.IsNullOrWhiteSpace(this.TempFolderPath))
                {
                    this.TempFolderPath = TempFolderHelper.CreateUniqueTempFolder();
                }

                var spRecentDocuments = list.SPListService.GetRecentDocuments(webServiceUrl, cancellationToken);

                // Passes the fetched collection to LoadItemsCommandOnExecuted through the command.
                command.OnCompleted(LoadItemsCommandOnExecuted, spRecentDocuments);
            }
        }

        /// <summary>
        /// The LoadItemsCommand Execute completed handler.
        /// </summary>
        private void LoadItemsCommandOnExecuted(ISPRecentDocumentCollection spRecentDocuments)
        {
            try
            {
                this.IsBusy = false;
                // IsSuspended stays true while rows are added and is reset in finally, even if
                // adding fails.
                this.IsSuspended = true;

                // A null collection adds no rows, but auto-sizing still runs.
                if (spRecentDocuments != null)
                {
                    foreach (var spRecentDocument in spRecentDocuments)
                    {
                        this.Items.Add(new RecentDocumentsItemViewModel(spRecentDocument, this));
                    }
                }

                this.UpdateColumnAutoSizing();
            }
            catch (Exception error)
            {
                Logger.Current.Log(error.ToString(), Category.General, Priority.High);
            }
            finally
            {
                this.IsSuspended = false;

                this.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// The LoadItemsCommand Execute terminated on error handler.
        /// </summary>
        /// <param name="error">A <see cref="System.Exception"/> that represents the error that caused the command to terminate.</param>
        private void LoadItemsCommandOnError(Exception error)
        {
            Logger.Current.Log(error.ToString(), Category.General, Priority.High);

            // Clears the busy state on failure too, just as the success handler does.
            this.IsBusy = false;
        }

        /// <summary>
        /// The SelectAllItemsCommand ExecuteHandler.
        /// </summary>
        /// <param name="param">A <see cref="System.Object"/> that represents the command parameter.</param>
        private void SelectAllItemsCommandExecute(Object param)
        {
            using (this.Selection.DeferChanges())
            {
                // Works as a toggle. If anything is selected, everything is deselected; otherwise
                // every non-group row is selected.
                if (this.Selection.Count > 0)
                {
                    // Walks backward because setting IsSelected to false removes the item from
                    // Selection. With three selected rows, indexes 2, 1 and 0 are cleared in turn,
                    // whereas a forward walk would skip rows.
                    for (var index = this.Selection.Count - 1; index > -1; index--)
                    {
                        var item = this.Selection[index];

                        item.IsSelected = false;
                    }
                }
                else if (this.Items != null)
                {
                    foreach (var item in this.Items)
                    {
                        // Group header rows are skipped because they aren't selectable.
                        if (item.IsGroup)
                        {
                            continue;
                        }

                        item.IsSelected = true;
                    }
                }
            }
        }
    }
}
