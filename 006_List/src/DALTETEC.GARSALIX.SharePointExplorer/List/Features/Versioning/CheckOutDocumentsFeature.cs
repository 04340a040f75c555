/*
 * Offers a list command that checks out the selected files by handing them to the versioning
 * dialog. The command is enabled only when all of these hold: the parameter is a ListViewModel
 * with a list and a selected view, at least one file is selected, and no selected file is already
 * checked out. Any exception during that check counts as disabled. Executing it packs the list and
 * the files not yet checked out into a CheckOut VersioningContext, stores it as DialogData and
 * opens the versioning dialog. That is the shape VersioningDialogViewModel's load expects in
 * DialogData.
 */
using System;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning.Models;
using DALTETEC.GARSALIX.SharePointExplorer.List.ViewModels;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Versioning
{
  public class CheckOutDocumentsFeature : IListFeature
  {
    public CheckOutDocumentsFeature()
    {
      Command = new Command(CommandExecute, CommandCanExecute);
    }

    public string Id
    {
      get
      {
        return "CheckOutDocumentsFeature";
      }
    }

    public string Title { get; set; }

    public ICommand Command { get; private set; }

    private bool CommandCanExecute(object param)
    {
      try
      {
        ListViewModel listViewModel = param as ListViewModel;
        if (listViewModel == null)
        {
          return false;
        }
        if (listViewModel.SPList == null)
        {
          return false;
        }
        if (listViewModel.SelectedView == null)
        {
          return false;
        }
        // Stays true only while no selected file is checked out. Example: three files selected
        // with the second checked out ends the loop with false and disables the command.
        bool checkedOut = true;
        ISPItemCollection spItems = listViewModel.SelectedView.GetSelectedSPFiles();
        if (spItems.Count == 0)
        {
          return false;
        }
        foreach (ISPItem spItem in spItems)
        {
          if (spItem.CheckedOut)
          {
            checkedOut = false;
            break;
          }
        }
        if (!checkedOut)
        {
          return false;
        }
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
        var listViewModel = param as ListViewModel;
        // Filters again at execution time, keeping only files that are not checked out.
        SPItemCollection spItems = new SPItemCollection();
        ISPItemCollection spSelectedItems = listViewModel.SelectedView.GetSelectedSPFiles();
        foreach (ISPItem spItem in spSelectedItems)
        {
          if (!spItem.CheckedOut)
          {
            spItems.Add(spItem);
          }
        }
        VersioningContext versioningContext = new VersioningContext
        {
          Mode = VersioningMode.CheckOut,
          SPList = listViewModel.SPList,
          SPItems = spItems
        };
        // DialogData is set before the dialog is shown, so it is in place when the dialog loads.
        // If the dialog command refuses, nothing is stored. Exceptions are logged at high
        // priority.
        if (listViewModel.ShowDialogCommand.CanExecute(ViewNames.VersioningDialog))
        {
          listViewModel.DialogData = versioningContext;
          listViewModel.ShowDialogCommand.Execute(ViewNames.VersioningDialog);
        }
      }
      catch (Exception ex)
      {
        Logger.Current.Log(ex.ToString(), Category.Exception, Priority.High);
      }
    }
  }
}
