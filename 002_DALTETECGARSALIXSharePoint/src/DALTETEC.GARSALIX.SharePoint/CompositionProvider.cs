/*
 * Registers the SharePoint module's services with the composition container. Each one uses a
 * singleton creation policy, so every consumer shares one instance. Some types are registered
 * against an interface and others as their own concrete type, so consumers must ask for each type
 * the way it is registered here. OnCompositionComplete does nothing.
 */
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;

using DALTETEC.GARSALIX.SharePoint.Client;
using DALTETEC.GARSALIX.SharePoint.Client.Services;
using DALTETEC.GARSALIX.SharePoint.Net;
using DALTETEC.GARSALIX.SharePoint.Net.Globalization;
using DALTETEC.GARSALIX.SharePoint.Sx;

using DALTETEC.GARSALIX.SharePoint.WebServices;
using DALTETEC.GARSALIX.SharePoint.WebServices.ServiceLocationManagement;
using DALTETEC.GARSALIX.SharePoint.WebServices.WebServiceProviders;

namespace DALTETEC.GARSALIX.SharePoint
{
    public sealed class CompositionProvider : ICompositionProvider
    {
        public void ComposeParts(ICompositionContainer compositionContainer)
        {
            compositionContainer.RegisterType(typeof(IConfigurationProvider), typeof(ConfigurationProvider), CreationPolicy.Singleton);

            // As a singleton, CertificateLocator runs its constructor once per container. That
            // constructor sets the process-wide server certificate callback.
            compositionContainer.RegisterType(typeof(ICertificateLocator), typeof(CertificateLocator), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IWebProxyLocator), typeof(WebProxyLocator), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IWebServiceLocator), typeof(WebServiceLocator), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(IWebServiceProvider), typeof(WebServiceProvider), CreationPolicy.Singleton);

            compositionContainer.RegisterType(typeof(ISPListService), typeof(SPListService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(ISPNavigationService), typeof(SPNavigationService), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(SPNavigationListFolderService), CreationPolicy.Singleton);

            compositionContainer.RegisterType(typeof(LocalizationManager), CreationPolicy.Singleton);
            compositionContainer.RegisterType(typeof(SpConnectionManager), CreationPolicy.Singleton);

            compositionContainer.RegisterType(typeof(SxDataService), CreationPolicy.Singleton);
        }

        public void OnCompositionComplete(ICompositionContainer compositionContainer)
        {
        }
    }
}
