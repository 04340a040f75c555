/*
 * Opens a new mail addressed to the support address read from the Outlook configuration provider,
 * which is found through the service locator.
 */
namespace DALTETEC.GARSALIX.Outlook.Support.Services
{
    using DALTETEC.GARSALIX.Infrastructure;
    using DALTETEC.GARSALIX.Infrastructure.Composition;
    using DALTETEC.GARSALIX.Infrastructure.Configuration;
    using DALTETEC.GARSALIX.Outlook.Utilities;


    public sealed class SupportService : ISupportService
    {
        #region Constructor

        public SupportService()
        {
        }

        #endregion


        #region Methods (ISupportService Members)

        public void ShowContactSupportForm()
        {
            IConfigurationService configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();

            DALTETEC.GARSALIX.Outlook.ConfigurationProvider configuration = configurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Outlook.ConfigurationProvider>();

            // Only the fourth argument, the configured address, is supplied; the other three are
            // passed as null.
            MapiUtility.Current.CreateAndDisplayMail(null, null, null, configuration.SupportEmailAddress);
        }

        #endregion
    }
}
