/*
 * Holds cached navigation elements with commands to load and save them, plus flags for whether
 * loading has happened and whether work is in progress.
 */
using System;
using System.Windows.Input;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation
{
    public interface INavigationCacheService
    {
        ItemsSource<ISPNavigationElement> SPNavigationElements { get; }
        
        Boolean IsLoaded { get; }
        ICommand LoadCommand { get; }
        ICommand SaveCommand { get; }

        Boolean IsBusy { get; }
    }
}
