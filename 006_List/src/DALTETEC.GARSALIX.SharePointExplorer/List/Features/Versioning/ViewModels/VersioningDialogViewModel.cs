/*
 * Hosts the versioning dialog. On load it takes the VersioningContext a list feature placed in the
 * list's DialogData, links the session to that context and to this dialog, loads the session and
 * chooses the first view. CurrentViewName holds the view to show, and ShowViewCommand sets it.
 * Unload lets the session unload and then drops it, so a second unload does nothing.
 */
using System;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.ViewModels
{
  public class VersioningDialogViewModel : ViewModel
  {
    /// <summary>
    /// Taken from the list's CloseDialogCommand during load; null before that.
    /// </summary>
    private ICommand closeCommand;
    private object currentViewName;
    private VersioningSessionViewModel session;

    public VersioningDialogViewModel(VersioningSessionViewModel session)
    {
      Session = session;
      LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
      UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);
      ShowViewCommand = new Command(ShowViewCommandExecute, ShowViewCommandCanExecute);
    }

    public object CurrentViewName
    {
      get
      {
        return currentViewName;
      }
      set
      {
        if (currentViewName != value)
        {
          currentViewName = value;
          NotifyPropertyChanged("CurrentViewName");
        }
      }
    }

    public VersioningSessionViewModel Session
    {
      get
      {
        return session;
      }
      set
      {
        if (session != value)
        {
          session = value;
          NotifyPropertyChanged("Session");
        }
      }
    }

    public ICommand CloseCommand
    {
      get
      {
        return closeCommand;
      }
      set
      {
        if (closeCommand != value)
        {
          closeCommand = value;
          NotifyPropertyChanged("CloseCommand");
        }
      }
    }

    public Command ShowViewCommand { get; private set; }

    private bool LoadCommandCanExecute(object param)
    {
      return true;
    }

    /// <summary>
    /// Does nothing unless the parameter is a ListViewModel whose DialogData is an
    /// IVersioningContext. The session's context and Dialog are set before its LoadCommand runs,
    /// and the session is loaded before the view choice reads its context.
    /// </summary>
    private void LoadCommandExecute(object param)
    {
      try
      {
        var listViewModel = param as ListViewModel;
        if (listViewModel != null)
        {
          IVersioningContext versioningContext = listViewModel.DialogData as IVersioningContext;
          if (versioningContext != null)
          {
            CloseCommand = listViewModel.CloseDialogCommand;
            Session.VersioningContext = versioningContext;
            Session.Dialog = this;
            if (Session.LoadCommand.CanExecute(null))
            {
              Session.LoadCommand.Execute(null);
            }
            // DiscardCheckOut always shows confirmation first, as does any other mode except
            // CheckIn when there is more than one item; everything else goes straight to progress.
            // Example: CheckOut of 2 items confirms, CheckIn of 5 and CheckOut of 1 go to
            // progress, and DiscardCheckOut of 1 confirms.
            if ((Session.VersioningContext.SPItems.Count > 1 && Session.VersioningContext.Mode != VersioningMode.CheckIn) || Session.VersioningContext.Mode == VersioningMode.DiscardCheckOut)
            {
              if (ShowViewCommand.CanExecute(ViewNames.ConfirmationView))
              {
                ShowViewCommand.Execute(ViewNames.ConfirmationView);
              }
            }
            else
            {
              if (ShowViewCommand.CanExecute(ViewNames.ProgressView))
              {
                ShowViewCommand.Execute(ViewNames.ProgressView);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
      }
    }

    private bool UnloadCommandCanExecute(object param)
    {
      return true;
    }

    private void UnloadCommandExecute(object param)
    {
      try
      {
        if (Session != null)
        {
          if (Session.UnloadCommand.CanExecute(null))
          {
            Session.UnloadCommand.Execute(null);
          }
          Session = null;
        }
      }
      catch (Exception ex)
      {
        Logger.Current.Log(ex);
      }
    }

    private bool ShowViewCommandCanExecute(object param)
    {
      return true;
    }

    private void ShowViewCommandExecute(object param)
    {
      try
      {
        // A non-string parameter sets CurrentViewName to null.
        CurrentViewName = param as string;
      }
      catch (Exception ex)
      {
        Logger.Current.Log(ex.ToString(), Category.Exception, Priority.Low);
      }
    }
  }
}
