/*
 * Drives the report step at the end of an upload. LoadCommand takes the UploadSessionViewModel,
 * copies the added and failed counts, and starts GetEditableItemsAsyncCommand, which asks the
 * upload service which items can still be edited. The results come back through OnCompleted to the
 * completion method. That method fills Session.EditableItems and then opens the properties editor,
 * closes the dialog, or just clears IsBusy. Exceptions in these steps are logged rather than
 * rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using System.Threading;
using System.Collections.Generic;
using DALTETEC.GARSALIX.Infrastructure.Logging;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.Reporter
{
	public class ReporterViewModel : ViewModel
	{
		/// <summary>
		/// Assigned from the LoadCommand parameter; every later handler reads from it.
		/// </summary>
		public UploadSessionViewModel Session { get; set; }
		#region Commands

		#region Load

		public ReporterViewModel()
			: base()
		{
			this.LoadCommand = new Command(
				this.LoadCommandExecute,
				this.LoadCommandCanExecute
				);

			this.GetEditableItemsAsyncCommand = new AsyncCommand(
				new Action<object>(this.GetEditableItemsAsyncCommandExecute),
				new Predicate<object>(this.GetEditableItemsAsyncCommandCanExecute),
				new Action<Exception>(this.GetEditableItemsAsyncCommandOnError));

			this.EditPropertiesCommand = new Command(
				this.EditPropertiesCommandExecute,
				this.EditPropertiesCommandCanExecute);
		}

		/// <summary>
		/// Stays false unless the service returns at least one item that maps to a session item
		/// view model; it gates EditPropertiesCommand.
		/// </summary>
		private bool hasEditableItems;
		public bool HasEditableItems
		{
			get
			{
				return this.hasEditableItems;
			}
			set
			{
				if (this.hasEditableItems != value)
				{
					this.hasEditableItems = value;
					this.NotifyPropertyChanged("HasEditableItems");
				}
			}
		}
		/// <summary>
		/// A snapshot taken at load time; it does not follow later changes to the session lists.
		/// </summary>
		private int addedItemsCount;
		public int AddedItemsCount
		{
			get
			{
				return this.addedItemsCount;
			}
			set
			{
				if (this.addedItemsCount != value)
				{
					this.addedItemsCount = value;
					this.NotifyPropertyChanged("AddedItemsCount");
				}
			}
		}
		private int failedItemsCount;
		public int FailedItemsCount
		{
			get
			{
				return this.failedItemsCount;
			}
			set
			{
				if (this.failedItemsCount != value)
				{
					this.failedItemsCount = value;
					this.NotifyPropertyChanged("FailedItemsCount");
				}
			}
		}
		private bool LoadCommandCanExecute(object param)
		{
			// Allows exactly one load per instance.
			return this.IsLoaded == false;
		}

		private void LoadCommandExecute(object param)
		{
			try
			{
				// Set before anything else, so a load that throws is not retried.
				this.IsLoaded = true;
				// A parameter of another type gives null here, and the next line then throws into
				// the log.
				this.Session = param as UploadSessionViewModel;
				this.AddedItemsCount = Session.AddedItems.Count;
				this.FailedItemsCount = Session.FailedItems.Count;
				if (this.GetEditableItemsAsyncCommand.CanExecute(null))
				{
					// Marked busy before starting; the completion and error paths are the ones
					// that clear it.
					this.IsBusy = true;
					this.GetEditableItemsAsyncCommand.Execute(null);
				}
			}
			catch (Exception e)
			{
				Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);
			}
		}

		#endregion

		
		#region GetEditableItemsAsync
		public AsyncCommand GetEditableItemsAsyncCommand { get; private set; }
		private bool GetEditableItemsAsyncCommandCanExecute(object param)
		{
			return true;
		}
		/// <summary>
		/// Reads the service, context, items and cancellation token from Session, asks for the
		/// editable items, and stops scanning at the first one that is checked out.
		/// </summary>
		private void GetEditableItemsAsyncCommandExecute(object param)
		{
			var command = this.GetEditableItemsAsyncCommand;
			var session = this.Session;
			var uploadService = session.UploadService;
			var uploadContext = session.UploadContext;
			var uploadItems = session.GetUploadItemCollection();
			var cancellationToken = session.CancellationTokenSource.Token;
			var editableUploadItems = uploadService.GetEditableItems(uploadContext, uploadItems, cancellationToken);
			bool hasCheckedOutItems = false;
			foreach(var i in editableUploadItems)
			{
				if(i.ListItem.CheckedOut == true)
				{
					hasCheckedOutItems = true;
					break;
				}
			}

            // Passes both results to the completion method through the command.
            command.OnCompleted(GetEditableItemsAsyncCommandOnExcuted, editableUploadItems, hasCheckedOutItems);
		}

		private void GetEditableItemsAsyncCommandOnExcuted(
			IUploadItemCollection editableUploadItems,
			bool hasCheckedOutItems)
		{
			try
			{
				if (editableUploadItems != null)
				{
					// A null or empty result leaves HasEditableItems at its previous value.
					if (editableUploadItems.Count > 0)
					{
						foreach (var editableUploadItem in editableUploadItems)
						{
							// Items with no matching view model are skipped. For example, if three
							// are returned and one has no match, two are added, and the flag comes
							// from EditableItems.Count, not from the result count.
							var itemViewModel = this.Session.GetItem(editableUploadItem);
							if (itemViewModel != null)
							{
								this.Session.EditableItems.Add(itemViewModel);
							}
						}

						this.HasEditableItems = this.Session.EditableItems.Count > 0;
					}
				}

				if (this.HasEditableItems == true)
				{
					// On this path IsBusy is not cleared here, and the properties editor is shown
					// instead.
					if (hasCheckedOutItems == true)
					{
						if (this.EditPropertiesCommand.CanExecute(null))
						{
							this.EditPropertiesCommand.Execute(null);
						}
					}
					else
					{
						IsBusy = false;
					}
				}
				else
				{
					// With nothing to edit, the dialog closes only when the configuration asks for
					// it.
					if (this.Session.ConfigurationProvider.UploadCloseDialogBoxWhenUploadCompletes == true)
					{
						if (this.Session.Dialog.CloseCommand.CanExecute(true))
						{
							this.Session.Dialog.CloseCommand.Execute(true);
						}
					}
					else
					{
						IsBusy = false;
					}
				}
			}
			catch (Exception e)
			{
				Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);
			}
		}

		private void GetEditableItemsAsyncCommandOnError(Exception error)
		{
			// A failure in the lookup only clears the busy state; the counts and flags stay as
			// they were.
			IsBusy = false;
		}
		#endregion

		#region EditProperties

		public Command EditPropertiesCommand { get; private set; }
		private bool EditPropertiesCommandCanExecute(object param)
		{
			// Executable only when there are editable items.
			return this.HasEditableItems;
		}

		private void EditPropertiesCommandExecute(object param)
		{
			try
			{
				// Switches the session dialog to the properties editor view.
				if (this.Session.Dialog.ShowViewCommand.CanExecute(ViewNames.PropertiesEditorView))
				{
					this.Session.Dialog.ShowViewCommand.Execute(ViewNames.PropertiesEditorView);
				}
			}
			catch (Exception e)
			{
				Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);
			}
		}
		#endregion
		#endregion
	}
}
