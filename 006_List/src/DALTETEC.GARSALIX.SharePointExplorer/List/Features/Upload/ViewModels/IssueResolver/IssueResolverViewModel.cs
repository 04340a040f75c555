/*
 * Steps an upload session through issue checks one type at a time, in the order InvalidName,
 * InvalidPath, FolderExists, FileExists, MailPermission, and moves on to the uploader view once no
 * type is left. Load stores the session and starts CheckIssues, which asks the session's upload
 * service for issues of CurrentIssueType. When none come back, the type advances and the check
 * repeats; when some do, the view model stops being busy so the user can choose actions. FixIssues
 * applies those choices, sends whatever is left to the service, and keeps any unfixed results as
 * CriticalIssues. Otherwise it goes on to the next type. Session must be set by Load before any
 * other command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.ViewModels.IssueResolver
{
  public class IssueResolverViewModel : ViewModel
  {
    private string description;
    /// <summary>
    /// Issue type being checked. The constructor starts it at InvalidName, SelectNextIssueType
    /// advances it, and None means checking is finished.
    /// </summary>
    private UploadIssueType currentIssueType;
    /// <summary>
    /// Issues of the current type that are waiting for a decision. Each view model wraps a service
    /// IUploadIssue, so GetIssue can map service results back to it.
    /// </summary>
    private ItemsSource<UploadIssueViewModel> issues;
    /// <summary>
    /// Issues the service reported as not fixed after the last fix run; rebuilt from each fix
    /// result.
    /// </summary>
    private ItemsSource<UploadIssueViewModel> criticalIssues;
    private bool hasIssues;
    private bool hasMultipleIssues;
    private bool hasFileIssues;
    private bool hasFolderIssues;
    private bool hasCriticalIssues;
    private bool hasDecisions;

    /// <summary>
    /// Starts busy because Load begins the first issue query at once, and starts with InvalidName,
    /// the first type in SelectNextIssueType's order.
    /// </summary>
    public IssueResolverViewModel()
    {
      CurrentIssueType = UploadIssueType.InvalidName;
      IsBusy = true;
      Issues = new ItemsSource<UploadIssueViewModel>();
      CriticalIssues = new ItemsSource<UploadIssueViewModel>();
      LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
      CheckIssuesCommand = new Command(CheckIssuesCommandExecute, CheckIssuesCommandCanExecute);
      ShowDecisionsCommand = new Command(ShowDecisionsCommandExecute, ShowDecisionsCommandCanExecute);
      SetPreferedActionCommand = new Command(SetPreferedActionCommandExecute, SetPreferedActionCommandCanExecute);
      GetIssuesAsyncCommand = new AsyncCommand(GetIssuesAsyncCommandExecute, GetIssuesAsyncCommandCanExecute, GetIssuesAsyncCommandOnError);
      FixIssuesCommand = new Command(FixIssuesCommandExecute, FixIssuesCommandCanExecute);
      FixIssuesAsyncCommand = new AsyncCommand(FixIssuesAsyncCommandExecute, FixIssuesAsyncCommandCanExecute, FixIssuesAsyncCommandOnError);
    }

    /// <summary>
    /// Null until Load runs. GetIssues, FixIssues, RemoveIssue and the handoff to the uploader view
    /// all dereference it.
    /// </summary>
    public UploadSessionViewModel Session { get; private set; }

    public string Description
    {
      get
      {
        return description;
      }
      set
      {
        if (description != value)
        {
          description = value;
          NotifyPropertyChanged("Description");
        }
      }
    }

    public UploadIssueType CurrentIssueType
    {
      get
      {
        return currentIssueType;
      }
      set
      {
        if (currentIssueType != value)
        {
          currentIssueType = value;
          NotifyPropertyChanged("CurrentIssueType");
        }
      }
    }

    public ItemsSource<UploadIssueViewModel> Issues
    {
      get
      {
        return issues;
      }
      set
      {
        if (issues != value)
        {
          issues = value;
          NotifyPropertyChanged("Issues");
        }
      }
    }

    public ItemsSource<UploadIssueViewModel> CriticalIssues
    {
      get
      {
        return criticalIssues;
      }
      set
      {
        if (criticalIssues != value)
        {
          criticalIssues = value;
          NotifyPropertyChanged("CriticalIssues");
        }
      }
    }

    public bool HasIssues
    {
      get
      {
        return hasIssues;
      }
      set
      {
        if (hasIssues != value)
        {
          hasIssues = value;
          NotifyPropertyChanged("HasIssues");
        }
      }
    }

    public bool HasMultipleIssues
    {
      get
      {
        return hasMultipleIssues;
      }
      set
      {
        if (hasMultipleIssues != value)
        {
          hasMultipleIssues = value;
          NotifyPropertyChanged("HasMultipleIssues");
        }
      }
    }

    public bool HasFileIssues
    {
      get
      {
        return hasFileIssues;
      }
      set
      {
        if (hasFileIssues != value)
        {
          hasFileIssues = value;
          NotifyPropertyChanged("HasFileIssues");
        }
      }
    }

    public bool HasFolderIssues
    {
      get
      {
        return hasFolderIssues;
      }
      set
      {
        if (hasFolderIssues != value)
        {
          hasFolderIssues = value;
          NotifyPropertyChanged("HasFolderIssues");
        }
      }
    }

    public bool HasDecisions
    {
      get
      {
        return hasDecisions;
      }
      set
      {
        if (hasDecisions != value)
        {
          hasDecisions = value;
          NotifyPropertyChanged("HasDecisions");
        }
      }
    }

    public bool HasCriticalIssues
    {
      get
      {
        return hasCriticalIssues;
      }
      set
      {
        if (hasCriticalIssues != value)
        {
          hasCriticalIssues = value;
          NotifyPropertyChanged("HasCriticalIssues");
        }
      }
    }

    /// <summary>
    /// False once Load has set IsLoaded, so the session is taken and checking starts only on the
    /// first load.
    /// </summary>
    private bool LoadCommandCanExecute(object param)
    {
      return !IsLoaded;
    }

    /// <summary>
    /// Takes the UploadSessionViewModel passed as the parameter (null for any other type) and
    /// starts the check chain; exceptions are logged at low priority, not thrown.
    /// </summary>
    private void LoadCommandExecute(object param)
    {
      try
      {
        this.IsLoaded = true;
        this.Session = param as UploadSessionViewModel;
        if (CheckIssuesCommand.CanExecute(null))
        {
          CheckIssuesCommand.Execute(null);
        }
      }
      catch (Exception ex)
      {
        Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low);
      }
    }

    public Command CheckIssuesCommand { get; private set; }

    private bool CheckIssuesCommandCanExecute(object param)
    {
      return true;
    }

    /// <summary>
    /// Entry point of the check loop. Both completion handlers come back here after advancing
    /// CurrentIssueType. Example: if no type yields issues, five advances lead from InvalidName to
    /// None, GetIssuesAsyncCommand refuses, and the uploader view is shown.
    /// </summary>
    private void CheckIssuesCommandExecute(object param)
    {
      if (GetIssuesAsyncCommand.CanExecute(null))
      {
        IsBusy = true;
        GetIssuesAsyncCommand.Execute(null);
      }
      else
      {
        //Move beyond the IssueResolver view if there are no issues to resolve
        if (Session.Dialog.ShowViewCommand.CanExecute(ViewNames.UploaderView))
        {
          Session.Dialog.ShowViewCommand.Execute(ViewNames.UploaderView);
        }
      }
    }

    public AsyncCommand GetIssuesAsyncCommand { get; private set; }
    
    /// <summary>
    /// Refusing on None is what ends the loop in CheckIssuesCommandExecute.
    /// </summary>
    public bool GetIssuesAsyncCommandCanExecute(object param)
    {
      if (CurrentIssueType == UploadIssueType.None)
      {
        return false;
      }
      return true;
    }

    private void GetIssuesAsyncCommandExecute(object param)
    {
      // Copies the command, session, service, items, type and token into locals before the service
      // call. The queried type travels with the result through OnCompleted.
      var asyncCommand = GetIssuesAsyncCommand;
      var session = Session;
      var uploadContext = session.UploadContext;
      var uploadService = session.UploadService;
      var uploadItems = session.GetUploadItemCollection();
      var currentIssueType = CurrentIssueType;
      var ct = session.CancellationTokenSource.Token;
      Thread.Sleep(200);
      IUploadIssueCollection uploadIssues = uploadService.GetIssues(uploadContext, uploadItems, currentIssueType, ct);
      asyncCommand.OnCompleted(GetIssuesAsyncCommandOnExecuted, uploadIssues, currentIssueType);
    }

    /// <summary>
    /// Appends the found issues and refreshes the flags. If the type produced issues, busy is
    /// cleared so the user can decide; if it produced nothing, checking moves on to the next type.
    /// </summary>
    private void GetIssuesAsyncCommandOnExecuted(IUploadIssueCollection uploadIssues, UploadIssueType issueType)
    {
      PopulateIssues(uploadIssues, issueType);
      RefreshHasIssues();
      if (HasIssues)
      {
        IsBusy = false;
      }
      else
      {
        CurrentIssueType = SelectNextIssueType();
        if (CheckIssuesCommand.CanExecute(null))
        {
          CheckIssuesCommand.Execute(null);
        }
      }
    }

    /// <summary>
    /// Clears IsBusy after logging so a failed query does not leave the view busy; the check chain
    /// stops here.
    /// </summary>
    private void GetIssuesAsyncCommandOnError(Exception error)
    {
      Logger.Current.Log(error.ToString(), Category.Exception, Priority.Low);
      IsBusy = false;
    }

    public Command FixIssuesCommand { get; private set; }

    private bool FixIssuesCommandCanExecute(object param)
    {
      return true;
    }

    /// <summary>
    /// Applies decisions in two modes: an UploadIssueAction parameter is one choice for every
    /// issue; otherwise each issue's own Action is used. Skip removes the issue and its upload
    /// item, Merge and Replace remove only the issue, and any other action keeps it for the service
    /// fix. Example: actions Skip, Replace and Rename leave only the Rename issue, which is sent
    /// on. With a bulk Skip, none remain and the next type is checked.
    /// </summary>
    private void FixIssuesCommandExecute(object param)
    {
      HasDecisions = false;
      IsBusy = true;
      if (param != null && param is UploadIssueAction)
      {
        var uploadIssueAction = (UploadIssueAction)param;
        // Walks backwards because RemoveIssue shrinks Issues; a forward index would skip the
        // element after each removal.
        for (var i = Issues.Count - 1; i > -1; i--)
        {
          var issue = Issues[i];
          if (uploadIssueAction == UploadIssueAction.Skip)
          {
            RemoveIssue(issue, true); //Remove the item, we don't want to uplad it
          }
          else if (uploadIssueAction == UploadIssueAction.Merge || uploadIssueAction == UploadIssueAction.Replace)
          {
            RemoveIssue(issue, false); //Don't remove the item, we want to replace/update an existing file
          }
        }
      }
      else
      {
        for (var i = Issues.Count - 1; i > -1; i--)
        {
          var issue = Issues[i];
          var issueAction = issue.UploadIssue.Action;
          if (issueAction == UploadIssueAction.Skip)
          {
            RemoveIssue(issue, true); //Remove the item, we don't want to uplad it
          }
          else if (issueAction == UploadIssueAction.Merge || issueAction == UploadIssueAction.Replace)
          {
            RemoveIssue(issue, false); //Don't remove the item, we want to replace/update an existing file
          }
        }
      }
      // Runs only while issues remain. The same parameter is passed on, so a bulk action is also
      // stamped onto the issues sent to the service.
      if (FixIssuesAsyncCommand.CanExecute(param))
      {
        IsBusy = true;
        FixIssuesAsyncCommand.Execute(param);
      }
      else
      {
        CurrentIssueType = SelectNextIssueType();
        if (CheckIssuesCommand.CanExecute(null))
        {
          CheckIssuesCommand.Execute(null);
        }
      }
    }

    public AsyncCommand FixIssuesAsyncCommand { get; private set; }
    
    /// <summary>
    /// An empty list makes FixIssuesCommandExecute advance to the next type instead.
    /// </summary>
    private bool FixIssuesAsyncCommandCanExecute(object param)
    {
      return Issues.Count > 0;
    }

    /// <summary>
    /// Builds the service's issue list from the view models left in Issues. With a bulk action
    /// parameter, each of them gets that action before the fix call, overriding per-issue choices.
    /// </summary>
    private void FixIssuesAsyncCommandExecute(object param)
    {
      var asyncCommand = FixIssuesAsyncCommand;
      var uploadService = Session.UploadService;
      var uploadContext = Session.UploadContext;
      var ct = Session.CancellationTokenSource.Token;
      var uploadItems = Session.GetUploadItemCollection();
      var uploadIssues = GetUploadIssues();
      if (param is UploadIssueAction)
      {
        var uploadIssueAction = (UploadIssueAction)param;
        foreach (var uploadIssue in uploadIssues)
        {
          uploadIssue.Action = uploadIssueAction;
        }
      }
      IUploadIssueCollection uploadIssuesFixed = uploadService.FixIssues(uploadContext, uploadItems, uploadIssues, ct);
      asyncCommand.OnCompleted(FixIssuesAsyncCommandOnExecuted, uploadIssuesFixed);
    }

    /// <summary>
    /// Sorts the service result. Fixed issues are taken out of Issues; unfixed ones are matched
    /// back to their view models and collected in CriticalIssues. Results with no matching view
    /// model are ignored.
    /// </summary>
    private void FixIssuesAsyncCommandOnExecuted(IUploadIssueCollection uploadIssues)
    {
      CriticalIssues.Clear();
      UploadIssueViewModel issue;
      UploadIssueViewModel criticalIssue;
      foreach (var uploadIssue in uploadIssues)
      {
        if (uploadIssue.IsFixed)
        {
          issue = GetIssue(uploadIssue);
          if (issue != null)
          {
            RemoveIssue(issue, false);
          }
        }
        else 
        {
          criticalIssue = GetIssue(uploadIssue);
          if (criticalIssue != null)
          {
            CriticalIssues.Add(criticalIssue);
          }
        }
      }
      // If any issue is unfixed, Issues is replaced by just those and the type does not advance.
      // Otherwise checking continues with the next type.
      if (CriticalIssues.Count > 0)
      {
        Issues.Clear();
        foreach (var remainingIssue in CriticalIssues)
        {
          Issues.Add(remainingIssue);
        }
        RefreshHasIssues();
        IsBusy = false;
      }
      else
      {
        CurrentIssueType = SelectNextIssueType();
        if (CheckIssuesCommand.CanExecute(null))
        {
          CheckIssuesCommand.Execute(null);
        }
      }
    }

    /// <summary>
    /// Logs and clears IsBusy like the query error handler; Issues keeps whatever
    /// FixIssuesCommandExecute left in it.
    /// </summary>
    private void FixIssuesAsyncCommandOnError(Exception error)
    {
      Logger.Current.Log(error.ToString(), Category.Exception, Priority.Low);
      IsBusy = false;
    }

    public Command ShowDecisionsCommand { get; private set; }

    private bool ShowDecisionsCommandCanExecute(object param)
    {
      return true;
    }

    /// <summary>
    /// Preselects the recommended action for the current type on every issue, for example Replace
    /// for FileExists, then shows the decision controls. With no issues the preselection is
    /// skipped, but HasDecisions still becomes true.
    /// </summary>
    private void ShowDecisionsCommandExecute(object param)
    {
      var action = GetPreferedActionForIssueType(CurrentIssueType);
      if (SetPreferedActionCommand.CanExecute(action))
      {
        SetPreferedActionCommand.Execute(action);
      }
      HasDecisions = true;
    }

    public Command SetPreferedActionCommand { get; private set; }
    
    private bool SetPreferedActionCommandCanExecute(object param)
    {
      // Requires an UploadIssueAction value and at least one issue; the cast in the execute method
      // relies on the first check.
      return param is UploadIssueAction && Issues != null && Issues.Count > 0;
    }

    private void SetPreferedActionCommandExecute(object param)
    {
      var preferedAction = (UploadIssueAction)param;
      foreach (var issue in Issues)
      {
        issue.Action = preferedAction;
      }
    }

    /// <summary>
    /// MailPermission, None and any unlisted type all lead to None, which ends checking.
    /// </summary>
    private UploadIssueType SelectNextIssueType()
    {
      switch (CurrentIssueType)
      {
        case UploadIssueType.None:
          return UploadIssueType.None;
        
        case UploadIssueType.InvalidName:
          return UploadIssueType.InvalidPath;

        case UploadIssueType.InvalidPath:
          return UploadIssueType.FolderExists;

        case UploadIssueType.FolderExists:
          return UploadIssueType.FileExists;

        case UploadIssueType.FileExists:
          return UploadIssueType.MailPermission;
          
        case UploadIssueType.MailPermission:
          return UploadIssueType.None;

        default:
          return UploadIssueType.None;
      }
    }

    /// <summary>
    /// Appends and does not replace, so existing entries in Issues stay; a null or empty collection
    /// adds nothing.
    /// </summary>
    private void PopulateIssues(IUploadIssueCollection uploadIssues, UploadIssueType issueType)
    {
      if (uploadIssues != null && uploadIssues.Count > 0)
      {
        foreach (var uploadIssue in uploadIssues)
        {
          Issues.Add(new UploadIssueViewModel(uploadIssue));
        }
      }
    }

    /// <summary>
    /// Builds a fresh collection holding the underlying issues in the same order as Issues.
    /// </summary>
    private IUploadIssueCollection GetUploadIssues()
    {
      UploadIssueCollection uploadIssues = new UploadIssueCollection();
      foreach (var uploadIssueViewModel in Issues)
      {
        uploadIssues.Add(uploadIssueViewModel.UploadIssue);
      }
      return uploadIssues;
    }

    /// <summary>
    /// Example: three issues, one of them a folder issue, make HasIssues, HasMultipleIssues,
    /// HasFolderIssues and HasFileIssues all true.
    /// </summary>
    private void RefreshHasIssues()
    {
      HasIssues = Issues.Count > 0;
      HasMultipleIssues = Issues.Count > 1;
      HasFolderIssues = CheckHasFolderIssues();
      HasFileIssues = CheckHasFileIssues();
      HasCriticalIssues = CriticalIssues.Count > 0;
    }

    private bool CheckHasFolderIssues()
    {
      var hasFolderIssues = false;
      foreach (var uploadIssue in Issues)
      {
        if (uploadIssue.UploadIssue.IsFolderIssue)
        {
          hasFolderIssues = true;
          break;
        }
      }
      return hasFolderIssues;
    }

    private bool CheckHasFileIssues()
    {
      var hasFileIssues = false;
      foreach (var uploadIssue in Issues)
      {
        if (!uploadIssue.UploadIssue.IsFolderIssue)
        {
          hasFileIssues = true;
          break;
        }
      }
      return hasFileIssues;
    }

    /// <summary>
    /// Invalid names and paths get Rename, existing folders get Merge, and existing files get
    /// Replace. MailPermission and any other type get None.
    /// </summary>
    public UploadIssueAction GetPreferedActionForIssueType(UploadIssueType issueType)
    {
      switch (issueType)
      {
        case UploadIssueType.None:
          return UploadIssueAction.None;
        case UploadIssueType.InvalidName:
          return UploadIssueAction.Rename;
        case UploadIssueType.InvalidPath:
          return UploadIssueAction.Rename;
        case UploadIssueType.FolderExists:
          return UploadIssueAction.Merge;
        case UploadIssueType.FileExists:
          return UploadIssueAction.Replace;
        case UploadIssueType.MailPermission:
          return UploadIssueAction.None;
        default:
          return UploadIssueAction.None;
      }
    }

    /// <summary>
    /// Linear search comparing each view model's UploadIssue with ==; returns the first match, or
    /// null if none match.
    /// </summary>
    public UploadIssueViewModel GetIssue(IUploadIssue uploadIssue)
    {
      UploadIssueViewModel issue = null;
      foreach (var uploadIssueViewModel in Issues)
      {
        if (uploadIssueViewModel.UploadIssue == uploadIssue)
        {
          issue = uploadIssueViewModel;
          break;
        }
      }
      return issue;
    }

    /// <summary>
    /// With removeFromUploadItems true, the issue's item is also removed from the session's upload
    /// items; false keeps the item in the session.
    /// </summary>
    private void RemoveIssue(UploadIssueViewModel issue, bool removeFromUploadItems)
    {
      Issues.Remove(issue);
      //Remove the item from the upload items 
      if (removeFromUploadItems)
      {
        Session.RemoveItem(issue.UploadIssue.Item);
      }
    }
  }
}
