/*
 * Runs a step-by-step property editing pass over the editable items of an upload session, showing
 * one edit form at a time and then acting on the update action the user picked. LoadCommand stores
 * the session and sets the progress bounds, then starts EditNextItemCommand. That command moves
 * CurrentItem forward through Session.GetNextEditableItem and either opens a form through
 * ShowFormBrowserCommand or ends the pass through ShowReportCommand. After the form is submitted,
 * ProcessFormCommand branches on UpdateAction: it can move on, copy properties to the next item,
 * or verify the current item and copy its properties to every remaining item. The async commands
 * do their service calls and then register a continuation with OnCompleted; the continuation
 * advances CurrentItem and ProgressValue, and errors are logged and set HasError.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Forms;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using System.ComponentModel;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.DialogPages;

#endregion Imports

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.PropertiesEditor
{
   /// <summary>
   /// Keeps per-pass state (Session, CurrentItem, SourceItem, progress counters and form info) that
   /// the commands read and change in turn, so most commands need LoadCommand to have run first.
   /// </summary>
   public class PropertiesEditorViewModel : ViewModel
   {

      #region Constructors

      public PropertiesEditorViewModel()
         : base()
      {
         LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
         ChangeUpdateActionCommand = new Command(ChangeUpdateActionCommandExecute, ChangeUpdateActionCommandCanExecute);
         ShowFormBrowserCommand = new Command(ShowFormBrowserCommandExecute, ShowFormBrowserCommandCanExecute);
         CloseFormBrowserCommand = new Command(CloseFormBrowserCommandExecute, CloseFormBrowserCommandCanExecute);
         ProcessFormCommand = new Command(ProcessFormCommandExecute, ProcessFormCommandCanExecute);
         EditNextItemCommand = new Command(EditNextItemCommandExecute, EditNextItemCommandCanExecute);
         // Each async command gets three delegates: the work itself, a CanExecute check and an
         // error handler.
         CopyToNextItemAsyncCommand = new AsyncCommand(CopyToNextItemAsyncCommandExecute, CopyToNextItemAsyncCommandCanExecute, CopyToNextItemAsyncCommandOnError);
         VerifySourceItemAsyncCommand = new AsyncCommand(VerifySourceItemAsyncCommandExecute, VerifySourceItemAsyncCommandCanExecute, VerifySourceItemAsyncCommandOnError);
         // Unlike the other two async error handlers, the handler given here also runs
         // ShowReportCommand, so a failure while applying to all items ends the pass instead of
         // leaving it where it stopped.
         ApplyToAllItemsAsyncCommand = new AsyncCommand(ApplyToAllItemsAsyncCommandExecute, ApplyToAllItemyAsyncCommandCanExecute, ApplyToAllItemsAsyncCommandOnError);
         ShowReportCommand = new Command(ShowReportCommandExecute, ShowReportCommandCanExecute);
      }      
   
      #endregion Constructors

      #region Properties

         /// <summary>
         /// Assigned by LoadCommandExecute from the command parameter; every other command
         /// dereferences it, so they throw (and log) if Load has not set it.
         /// </summary>
         public UploadSessionViewModel Session { get; set; }

      private PropertiesEditorUpdateAction updateAction;
      /// <summary>
      /// Set through ChangeUpdateActionCommand and read only by ProcessFormCommandExecute, which
      /// branches on None, Next and All.
      /// </summary>
      public PropertiesEditorUpdateAction UpdateAction
      {
         get { return updateAction; }
         set
         {
            if (updateAction != value)
            {
               updateAction = value;
               NotifyPropertyChanged("UpdateAction");
            }
         }
      }

      private UploadItemViewModel currentItem;
      /// <summary>
      /// Starts as null, so the first GetNextEditableItem call receives null; it becomes null again
      /// once no editable item remains.
      /// </summary>
      public UploadItemViewModel CurrentItem
      {
         get { return currentItem; }
         set
         {
            if (currentItem != value)
            {
               currentItem = value;
               NotifyPropertyChanged("CurrentItem");
            }
         }
      }

      private UploadItemViewModel sourceItem;
      /// <summary>
      /// The item whose properties are copied to all following items; ProcessFormCommand sets it
      /// for the All action, and it is cleared when verification finds it missing or checked out.
      /// </summary>
      public UploadItemViewModel SourceItem
      {
         get { return sourceItem; }
         set
         {
            if (sourceItem != value)
            {
               sourceItem = value;
               NotifyPropertyChanged("SourceItem");
            }
         }
      }

      private string currentFormState;
      public string CurrentFormState
      {
         get { return currentFormState; }
         set
         {
            if (currentFormState != value)
            {
               currentFormState = value;
               NotifyPropertyChanged("CurrentFormState");
            }
         }
     }

      private bool hasFormInfo;
      public bool HasFormInfo
      {
         get { return hasFormInfo; }
         set
         {
            if (hasFormInfo != value)
            {
               hasFormInfo = value;
               NotifyPropertyChanged("HasFormInfo");
            }
         }
      }

      private DialogPageInfo currentFormInfo;
      public DialogPageInfo CurrentFormInfo
      {
         get { return currentFormInfo; }
         set
         {
            if (currentFormInfo != value)
            {
               currentFormInfo = value;
               NotifyPropertyChanged("CurrentFormInfo");
            }

            // Runs on every set, even when the value did not change, so HasFormInfo always tracks
            // whether a form is currently shown.
            HasFormInfo = CurrentFormInfo != null;

         }
      }

      private int progressMinimum;
      public int ProgressMinimum
      {
         get { return progressMinimum; }
         set
         {
            if (progressMinimum != value)
            {
               progressMinimum = value;
               NotifyPropertyChanged("ProgressMinimum");
            }
         }
      }

      private int progressMaximum;
      public int ProgressMaximum
      {
         get { return progressMaximum; }
         set
         {
            if (progressMaximum != value)
            {
               progressMaximum = value;
               NotifyPropertyChanged("ProgressMaximum");
            }
         }
      }

      private int progressValue;
      /// <summary>
      /// Increased by one for each item that is finished, skipped or copied to, counting up toward
      /// ProgressMaximum, which is the number of editable items.
      /// </summary>
      public int ProgressValue
      {
         get { return progressValue; }
         set
         {
            if (progressValue != value)
            {
               progressValue = value;
               NotifyPropertyChanged("ProgressValue");
            }
         }
      }

      private bool hasMultipleItems;
      public bool HasMultipleItems
      {
         get { return hasMultipleItems; }
         set
         {
            if (hasMultipleItems != value)
            {
               hasMultipleItems = value;
               NotifyPropertyChanged("HasMultipleItems");
            }
         }
      }

      private bool hasError;
      public bool HasError
      {
         get { return hasError; }
         set
         {
            if (hasError != value)
            {
               hasError = value;
               NotifyPropertyChanged("HasError");
            }
         }
      }

      private bool isUpdateActive;
      public bool IsUpdateActive
      {
         get { return isUpdateActive; }
         set
         {
            if (isUpdateActive != value)
            {
               isUpdateActive = value;
               NotifyPropertyChanged("IsUpdateActive");
            }
         }
      }

      private bool isCompleted;
      public bool IsCompleted
      {
         get { return isCompleted; }
         set
         {
            if (isCompleted != value)
            {
               isCompleted = value;
               NotifyPropertyChanged("IsCompleted");
            }
         }
      }

      #endregion Properties

      #region Commands

      #region LoadCommand

      /// <summary>
      /// Determines whether this instance [can execute load command] the specified param.
      /// </summary>
      /// <param name="param">The param.</param>
      /// <returns>
      ///   <c>true</c> if this instance [can execute load command] the specified param; otherwise, <c>false</c>.
      /// </returns>
      private bool LoadCommandCanExecute(object param)
      {
         // IsLoaded comes from the base class; once Load has run, this returns false, so the
         // session is loaded only once.
         bool returnValue = !IsLoaded;
         return returnValue;
      }

      /// <summary>
      /// Loads the command execute.
      /// </summary>
      /// <param name="param">The param.</param>
      private void LoadCommandExecute(object param)
      {
         try
         {
            // Set before anything that can throw, so even a failed load blocks a second attempt.
            IsLoaded = true;

            // If the parameter is not an UploadSessionViewModel, Session is null and the next line
            // throws; the catch below logs it and the pass never starts.
            Session = param as UploadSessionViewModel;

            // Resetting to 0 first raises a change even when the new count matches the old
            // maximum; for example, a maximum of 3 and a count of 3 notifies twice and ends at 3.
            ProgressMaximum = 0;
            ProgressMaximum = Session.EditableItems.Count;
            ProgressValue = 0;
            // True only for two or more items; one item gives false.
            HasMultipleItems = ProgressMaximum > 1;
            
            if (EditNextItemCommand.CanExecute(true))
            {
               // IsBusy comes from the base class and is set just before the first form is
               // requested.
               IsBusy = true;
               EditNextItemCommand.Execute(true);
            }
         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);

         }

      }

      #endregion LoadCommand

      #region ChangeUpdateActionCommand

      /// <summary>
      /// Gets the update action command.
      /// </summary>
      /// <value>The update action command.</value>
      public Command ChangeUpdateActionCommand { get; private set; }

      /// <summary>
      /// Determines whether the specified param is an update action.
      /// </summary>
      /// <param name="param">The param.</param>
      /// <returns>
      /// 	<c>true</c> if the specified param is an update action; otherwise, <c>false</c>.
      /// </returns>
      private bool ChangeUpdateActionCommandCanExecute(object param)
      {
         // Accepts only a boxed PropertiesEditorUpdateAction value, so the cast in Execute
         // succeeds whenever CanExecute was checked first.
         bool returnValue = param is PropertiesEditorUpdateAction;
         return returnValue;
      }

      /// <summary>
      /// Changes the update action.
      /// </summary>
      /// <param name="param">The param.</param>
      private void ChangeUpdateActionCommandExecute(object param)
      {
         try
         {
            UpdateAction = (PropertiesEditorUpdateAction)param;
         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);

         }
         
      }     

      #endregion ChangeUpdateActionCommand

      #region EditNextItemCommand

      /// <summary>
      /// Gets the edit next item command.
      /// </summary>
      /// <value>The edit next item command.</value>
      public Command EditNextItemCommand { get; private set; }

      /// <summary>
      /// Determines whether the edit next item command can execute.
      /// </summary>
      /// <param name="param">The param.</param>
      /// <returns>
      /// 	<c>true</c> always.
      /// </returns>
      private bool EditNextItemCommandCanExecute(object param)
      {
         bool returnValue = true;
         return returnValue;
      }

      /// <summary>
      /// Moves to the next editable item.
      /// </summary>
      /// <param name="param">The param.</param>
      private void EditNextItemCommandExecute(object param)
      {
         try
         {

            // Replaces the current item with its successor, passing the current item (null on the
            // first call) and 0.
            CurrentItem = Session.GetNextEditableItem(CurrentItem, 0);

            if (CurrentItem != null)
            {
               // A non-null item gets its edit form; null means no editable item is left, so the
               // pass ends with the report.
               if (ShowFormBrowserCommand.CanExecute(null))
               {
                  ShowFormBrowserCommand.Execute(null);
               }
            }
            else if (ShowReportCommand.CanExecute(null))
            {
               ShowReportCommand.Execute(null);
            }

      

         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);
         }

      }
      #endregion EditNextItemCommand
      #region CopyToNextItemAsyncCommand

      public AsyncCommand CopyToNextItemAsyncCommand { get; private set; }

      public bool CopyToNextItemAsyncCommandCanExecute(object param)
      {
         return true;
      }

      /// <summary>
      /// Re-reads the current item from the server, picks a source that has a list item, copies its
      /// properties to the target passed in the parameter, and then hands the target to the
      /// continuation.
      /// </summary>
      private void CopyToNextItemAsyncCommandExecute(object param)
      {
         AsyncCommand cmd = CopyToNextItemAsyncCommand;
         UploadSessionViewModel session = Session;
         IUploadService uploadService = session.UploadService;
         IUploadContext uploadContext = session.UploadContext;
         System.Threading.CancellationToken ct = session.CancellationTokenSource.Token;

         SPFieldCollection updatableFields = new SPFieldCollection();

         foreach (ISPField spField in uploadContext.SPList.Fields)
         {
            // Once ShowInEditForm is true, the Hidden and Computed clauses always pass, so in
            // effect a field must be shown in the edit form and not read-only. Title and any
            // internal name containing FileLeafRef are left out; a hidden computed field shown in
            // the edit form is kept.
            if (spField.ShowInEditForm
               && !spField.ReadOnly
               && (!spField.Hidden || spField.ShowInEditForm)
               && (spField.Type != SPFieldType.Computed || spField.ShowInEditForm)
               && spField.InternalName != "Title"
               && !spField.InternalName.Contains("FileLeafRef"))
            {
               updatableFields.Add(spField);
            }
          
         }

         // Overwrites the item's ListItem with the fresh server copy, limited to the filtered
         // fields; a null result triggers the fallback below.
         CurrentItem.UploadItem.ListItem = uploadService.GetSPItemById(uploadContext, CurrentItem.UploadItem, updatableFields, ct);         

         IUploadItem sourceUploadItem = CurrentItem.UploadItem;

         if (sourceUploadItem.ListItem == null)
         {
            // Walks backward from the item just before the current one and takes the nearest one
            // with a list item. For example, if the current item is at index 3, index 2 has no
            // list item and index 1 does, then index 1 becomes the source. If IndexOf returns -1,
            // the loop starts at -2 and does not run.
            for (int index = Session.EditableItems.IndexOf(CurrentItem) - 1; index > -1; index--)
            {
               var previousItem = Session.EditableItems[index];
               if (previousItem.UploadItem.ListItem != null)
               {
                  sourceUploadItem = previousItem.UploadItem;
                  break;
               }
            }
         }

         UploadItemViewModel targetItem = (UploadItemViewModel)param;

         IUploadItem targetUploadItem = targetItem.UploadItem;

         // When no item with a list item is found, nothing is copied, but the continuation below
         // still runs and advances to the target.
         if (sourceUploadItem.ListItem != null)
         {
            // Passes false as the fourth argument, where ApplyToAllItemsAsyncCommandExecute passes
            // true.
            uploadService.CopyFileProperties(uploadContext, sourceUploadItem, targetUploadItem, false, ct);
         }

         // Registers the continuation with the target item as its argument; the item then becomes
         // CurrentItem in CopyToNextItemAsyncCommandOnExecuted.
         cmd.OnCompleted(CopyToNextItemAsyncCommandOnExecuted, targetItem);
      }

      private void CopyToNextItemAsyncCommandOnExecuted(UploadItemViewModel nextItem)
      {

         try
         {

            // Counts the item just submitted, makes the target current and opens its form, so the
            // user reviews the copied values before submitting again.
            ProgressValue += 1;

            CurrentItem = nextItem;

            if (ShowFormBrowserCommand.CanExecute(null))
            {
               ShowFormBrowserCommand.Execute(null);
            }
         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);

         }

      }

      private void CopyToNextItemAsyncCommandOnError(Exception error)
      {
         Logger.Current.Log(Convert.ToString(error), Category.Exception, Priority.Medium);
         // Only flags the error; CurrentItem and progress stay as they were.
         HasError = true;
      }


      #endregion CopyToNextItemAsyncCommand

      #region ApplyToAllItemsAsyncCommand

      public AsyncCommand ApplyToAllItemsAsyncCommand { get; private set; }

      private bool ApplyToAllItemyAsyncCommandCanExecute(object param)
      {
         return true;
      }

      private void ApplyToAllItemsAsyncCommandExecute(object param)
      {
         // Copies SourceItem's properties into CurrentItem, then the continuation advances and
         // runs this command again. On the first pass CurrentItem is SourceItem itself, because
         // ProcessFormCommand set them equal.
         AsyncCommand cmd = ApplyToAllItemsAsyncCommand;
         UploadSessionViewModel session = Session;
         IUploadContext uploadContext = session.UploadContext;
         IUploadService uploadService = session.UploadService;
         System.Threading.CancellationToken ct = session.CancellationTokenSource.Token;

         UploadItemViewModel sourceItem = SourceItem;
         UploadItemViewModel currentitem = CurrentItem;

         // Passes true as the fourth argument, where the copy-to-next path passes false.
         uploadService.CopyFileProperties(uploadContext, sourceItem.UploadItem, currentitem.UploadItem, true, ct);

         cmd.OnCompleted(ApplyToAllItemsAsyncCommandOnExecuted);
      }

      private void ApplyToAllItemsAsyncCommandOnExecuted()
      {
         try
         {
            

            // Together with the re-execution below, this forms a loop with one service call per
            // item. For example, with 4 items and All chosen on the first, the copies go 1→1, 1→2,
            // 1→3, 1→4; ProgressValue goes from 0 to 4 and the report follows.
            CurrentItem = Session.GetNextEditableItem(CurrentItem, 0);

            ProgressValue += 1;

            if (CurrentItem != null)
            {
               if (ApplyToAllItemsAsyncCommand.CanExecute(null))
               {
                  ApplyToAllItemsAsyncCommand.Execute(null);
               }
            }
            else if (ShowReportCommand.CanExecute(null))
            {
               ShowReportCommand.Execute(null);
            }
         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);

         }
      }

      private void ApplyToAllItemsAsyncCommandOnError(object param)
      {
         Logger.Current.Log(Convert.ToString(param), Category.Exception, Priority.Medium);
         // Ends the pass right away, so items after the failed one are not processed.
         HasError = true;
         if (ShowReportCommand.CanExecute(null))
         {
            ShowReportCommand.Execute(null);
         }
      }

      #endregion ApplyToAllItemsAsyncCommand

      #region ShowUpdateResultCommand

      public Command ShowReportCommand { get; private set; }

      private bool ShowReportCommandCanExecute(object param)
      {
         return true;
      }

      private void ShowReportCommandExecute(object param)
      {
         try
         {
            // Depending on configuration, the pass either closes the hosting dialog (passing true)
            // or just sets IsCompleted for the view to react to.
            if (Session.ConfigurationProvider.UploadCloseDialogBoxWhenUploadCompletes)
            {
               if (Session.Dialog.CloseCommand.CanExecute(true))
               {
                  Session.Dialog.CloseCommand.Execute(true);
               }
            }
            else
            {
               IsCompleted = true;
            }

         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);

         }


      }
      #endregion ShowUpdateResultCommand

      #region ShowFormBrowserCommand

      public Command ShowFormBrowserCommand { get; private set; }

      private bool ShowFormBrowserCommandCanExecute(object param)
      {         
         return true;
      }

      private void ShowFormBrowserCommandExecute(object param)
      {
         try
         {
            // Builds an edit form for the current item's list item Id; if that ListItem is null,
            // the exception is caught and logged and no form is shown.
            FormInfo formInfo = new FormInfo(Session.UploadContext.SPList, FormType.Edit, CurrentItem.UploadItem.ListItem.Id);

            // A checked-out item gets the UploadCheckIn form type instead of the plain Edit form.
            if (CurrentItem.UploadItem.ListItem.CheckedOut)
            {
               formInfo.Type = FormType.UploadCheckIn;
            }

            DialogPageInfo formPageInfo = new DialogPageInfo()
            {
               Url = formInfo.BuildUrl() + "&isdlg=1",
               SPList = Session.UploadContext.SPList,
            };

            // Clearing first makes HasFormInfo and CurrentFormInfo go to false and null and then
            // back, so bindings see the old form go away before the new one appears.
            CurrentFormInfo = null;
            CurrentFormInfo = formPageInfo;
         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);
         }


      }      

      #endregion ShowFormBrowserCommand

      #region CloseFormBrowserCommand

      public Command CloseFormBrowserCommand { get; private set; }

      private bool CloseFormBrowserCommandCanExecute(object param)
      {
         return true;
      }

      private void CloseFormBrowserCommandExecute(object param)
      {
      }

      #endregion CloseFormBrowserCommand

      #region VerifySourceItem

      public AsyncCommand VerifySourceItemAsyncCommand { get; private set; }

      private bool VerifySourceItemAsyncCommandCanExecute(object param)
      {
         // Checks CurrentItem while Execute reads SourceItem; ProcessFormCommand makes them the
         // same item just before it runs this command.
         return CurrentItem != null;

      }

      private void VerifySourceItemAsyncCommandExecute(object param)
      {
         AsyncCommand cmd = VerifySourceItemAsyncCommand;
         UploadSessionViewModel session = Session;
         IUploadService uploadService = session.UploadService;
         IUploadContext uploadContext = session.UploadContext;
         System.Threading.CancellationToken ct = session.CancellationTokenSource.Token;

         // SourceItem is read here, before the continuation, so its null check and assignment
         // happen after the server call.
         var item = SourceItem;

         SPFieldCollection updatableFields = new SPFieldCollection();

         foreach (ISPField spField in uploadContext.SPList.Fields)
         {
            if (spField.ShowInEditForm
               && !spField.ReadOnly
               && (!spField.Hidden || spField.ShowInEditForm)
               && (spField.Type != SPFieldType.Computed || spField.ShowInEditForm)
               && spField.InternalName != "Title"
               && !spField.InternalName.Contains("FileLeafRef"))
            {
               updatableFields.Add(spField);
            }

         }

         // Re-reads the source item from the server using the same field filter as the
         // copy-to-next path; the result goes to the continuation.
         var spItem = uploadService.GetSPItemById(uploadContext, item.UploadItem, updatableFields, ct);

         cmd.OnCompleted(VerifySourceItemAsyncCommandOnExecuted, spItem);

      }

      private void VerifySourceItemAsyncCommandOnExecuted(ISPItem spItem)
      {
         try
         {
            // Stored even when null, so a missing server item leaves the source with no list item.
            SourceItem.UploadItem.ListItem = spItem; 

            // Applying to all goes ahead only when the item exists and is not checked out, and
            // IsUpdateActive is raised only when it does.
            if (spItem != null && !spItem.CheckedOut)
            {
               if (ApplyToAllItemsAsyncCommand.CanExecute(null))
               {
                  IsUpdateActive = true;
                  ApplyToAllItemsAsyncCommand.Execute(null);
               }
            }
            else
            {
               // Otherwise the source is dropped, the current item is counted as done and the pass
               // goes back to one form per item, starting with the next item.
               SourceItem = null;
               ProgressValue += 1;
               if (EditNextItemCommand.CanExecute(null))
               {
                  EditNextItemCommand.Execute(null);
               }
            }
         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);

         }
      }

      private void VerifySourceItemAsyncCommandOnError(Exception error)
      {
         Logger.Current.Log(Convert.ToString(error), Category.Exception, Priority.Medium);
         // Only flags the error; the pass does not go on to apply or to the next item.
         HasError = true;
      }

      #endregion VerifySourceItem
      #region ProcessFormCommand

      public Command ProcessFormCommand { get; private set; }
      private bool ProcessFormCommandCanExecute(object param)
      {
         return true;
      }

      private void ProcessFormCommandExecute(object param)
      {
         try
         {
            // None counts the current item and opens the next form; ProgressValue is increased
            // only when EditNextItemCommand can run.
            if (UpdateAction == PropertiesEditorUpdateAction.None)
            {
               if (EditNextItemCommand.CanExecute(null))
               {
                  ProgressValue += 1;
                  EditNextItemCommand.Execute(null);
               }
            }
            else if (UpdateAction == PropertiesEditorUpdateAction.Next)
            {
               // Looks ahead without changing CurrentItem; CurrentItem is replaced in the copy
               // continuation only after the copy. When no next item exists, the report is shown
               // without increasing ProgressValue.
               UploadItemViewModel item = Session.GetNextEditableItem(CurrentItem, 0);

               if (item != null)
               {
                  if (CopyToNextItemAsyncCommand.CanExecute(item))
                  {
                     CopyToNextItemAsyncCommand.Execute(item);
                  }
               }
               else if (ShowReportCommand.CanExecute(null))
               {
                  ShowReportCommand.Execute(null);
               }
            }
            else if (UpdateAction == PropertiesEditorUpdateAction.All)
            {
               // The item just submitted becomes the source for all remaining items and is
               // verified before anything is copied.
               SourceItem = CurrentItem;

               if (VerifySourceItemAsyncCommand.CanExecute(null))
               {
                  VerifySourceItemAsyncCommand.Execute(null);
               }
            }
         }
         catch (Exception e)
         {
            Logger.Current.Log(e.ToString(), Category.Exception, Priority.Medium);

         }
      }

      #endregion ProcessFormCommand
      #endregion Commands
   }
}
