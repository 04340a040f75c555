using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.Navigation.ViewModels
{
    /// <summary>
    /// The view model of the 'new link' flyout: the same connect-and-save logic as the 'new link' dialog.
    /// </summary>
    public class NewLinkFlyoutViewModel : NewLinkViewModel
    {
        public NewLinkFlyoutViewModel(
            IConfigurationService configurationService,
            INavigationCacheService navigationCacheService,
            ISPNavigationService spNavigationService)
            : base(configurationService, navigationCacheService, spNavigationService)
        {
        }
    }
}
