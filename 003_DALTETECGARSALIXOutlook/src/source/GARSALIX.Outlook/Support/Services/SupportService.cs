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

            ConfigurationProvider configuration = configurationService.GetConfigurationProvider<ConfigurationProvider>();

            MapiUtility.Current.CreateAndDisplayMail(emailTo: configuration.SupportEmailAddress);
        }

        #endregion
    }
}
