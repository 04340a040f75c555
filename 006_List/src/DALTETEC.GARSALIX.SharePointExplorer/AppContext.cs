/*
 * Supplies the application context that the composition infrastructure starts from. It reads the
 * app configuration, copies the browser-authentication preference into the SharePoint
 * configuration, and exposes the bootstrapper, the container provider, the splash, shell and error
 * view types, and the start and error callbacks. RunCommand hands every container registered with
 * the provider to the bootstrapper. When an error is reported, OnErrorExecute sorts it by
 * exception type into at most one of three issue flags, and each flag raises PropertyChanged when
 * its value changes.
 */
using System;
using System.Net;
using System.Windows.Controls;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Outlook.Support;
using DALTETEC.GARSALIX.SharePoint;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation;
using DALTETEC.GARSALIX.SharePointExplorer.Navigation.Views;
using DALTETEC.GARSALIX.SharePointExplorer.Shell;

namespace DALTETEC.GARSALIX.SharePointExplorer
{
  internal class AppContext : IAppContext
  {
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private ConfigurationProvider configurationProvider;
    private INavigationCacheService navigationCacheService;
    private bool hasActivationIssue;
    private bool hasConnectionIssue;
    private bool hasKeyIssue;

    internal AppContext(IConfigurationService configurationService, IWebServiceProvider webServiceProvider,
      INavigationCacheService navigationCacheService)
    {
      // The app's own configuration provider is kept, because Id and ServiceId read from it later.
      this.configurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();

      this.navigationCacheService = navigationCacheService;

      SharePoint.ConfigurationProvider sharePointConfigurationProvider = configurationService.GetConfigurationProvider<SharePoint.ConfigurationProvider>();

      // Copies the app setting onto the SharePoint configuration provider, so the SharePoint layer
      // uses the same browser-authentication preference.
      sharePointConfigurationProvider.WebSecurityAuthenticationUseBrowserAuthenticationWheneverIsPossible = this.configurationProvider.AppUseBrowserAuthenticationWheneverIsPossible;

      this.Bootstrapper = new AppContextBootstrapper(this);

      this.Provider = new AppContextProvider(webServiceProvider);

      this.ServiceName = "DALTETEC.GARSALIX.SharePointExplorer";

      this.ServiceId = this.configurationProvider.AppServiceId;

      this.StartAction = this.OnStartExecute;

      this.ErrorAction = this.OnErrorExecute;

      // Splash, Shell and Error hold view types, not instances.
      this.Splash = typeof(ProgressView);

      this.Shell = typeof(ShellView);

      this.Error = typeof(ActivationView);

      this.RunCommand = new Command(this.RunCommandExecute, this.RunCommandCanExecute);

      this.ContactSupportCommand = new Command(this.ContactSupportCommandExecute, this.ContactSupportCommandCanExecute);
    }

    /// <summary>
    /// Each issue flag raises PropertyChanged only when the value actually changes, so setting the
    /// same value twice notifies once.
    /// </summary>
    public bool HasActivationIssue
    {
      get { return this.hasActivationIssue; }
      set 
      { 
        if (this.hasActivationIssue != value)
        {
          this.hasActivationIssue = value;
          this.NotifyPropertyChanged("HasActivationIssue");
        }
      }
    }

    public bool HasConnectionIssue
    {
      get { return this.hasConnectionIssue; }
      set 
      { 
        if (this.hasConnectionIssue != value)
        {
          this.hasConnectionIssue = value;
          this.NotifyPropertyChanged("HasConnectionIssue");
        }
      }
    }

    public bool HasKeyIssue
    {
      get { return this.hasKeyIssue; }
      set 
      { 
        if (this.hasKeyIssue != value)
        {
          this.hasKeyIssue = value;
          this.NotifyPropertyChanged("HasKeyIssue");
        }
      }
    }

    public Command RunCommand { get; private set; }

    public Command ContactSupportCommand { get; private set; }

    public IAppContextBootstrapper Bootstrapper { get; private set; }

    public IAppContextProvider Provider { get; private set; }

    /// <summary>
    /// Id reads and writes the activation code directly in the configuration provider, and skips
    /// the write when the value is unchanged.
    /// </summary>
    public string Id
    {
      get { return this.configurationProvider.AppActivationCode; }
      set
      {
        if (this.configurationProvider.AppActivationCode != value)
        {
          this.configurationProvider.AppActivationCode = value;
        }
      }
    }

    public string ServiceName { get; private set; }

    public string ServiceId { get; private set; }

    public Action StartAction { get; private set; }

    public Action<Exception> ErrorAction { get; private set; }

    public object Shell { get; private set; }

    public object Splash { get; private set; }

    public object Error { get; private set; }

    /// <summary>
    /// The constructor always assigns Bootstrapper, so after construction this returns true.
    /// </summary>
    private bool RunCommandCanExecute(object param)
    {
      if (this.Bootstrapper != null)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Runs the bootstrapper once per container, in registration order, and does nothing when none
    /// are registered. GetContainers returns the provider's live list, so Run must not register or
    /// unregister containers during this loop.
    /// </summary>
    private void RunCommandExecute(object param)
    {
      foreach (object container in this.Provider.GetContainers())
      {
        this.Bootstrapper.Run(container);
      }
    }

    private bool ContactSupportCommandCanExecute(object param)
    {
      return true;
    }

    private void ContactSupportCommandExecute(object param)
    {
      ServiceLocator.Current.GetInstance<ISupportService>().ShowContactSupportForm();
    }

    /// <summary>
    /// Loads the navigation cache only if its command allows it; any exception from the load is
    /// caught and dropped, so the start action never throws.
    /// </summary>
    private void OnStartExecute()
    {
      try
      {
        if (this.navigationCacheService.LoadCommand.CanExecute(null))
        {
          this.navigationCacheService.LoadCommand.Execute(null);
        }
      }
      catch(Exception)
      {
      }
    }

    /// <summary>
    /// Sets at most one issue flag. IndexOutOfRangeException gives an activation issue and
    /// WebException gives a connection issue. Any other error counts as a key issue only when an
    /// activation code is stored; with an empty or whitespace Id, all three flags end up false.
    /// </summary>
    internal void OnErrorExecute(Exception error)
    {
      if (error is IndexOutOfRangeException)
      {
        this.HasActivationIssue = true;
        this.HasConnectionIssue = false;
        this.HasKeyIssue = false;
      }
      else if(error is WebException)
      {
        this.HasActivationIssue = false;
        this.HasConnectionIssue = true;
        this.HasKeyIssue = false;
      }
      else
      {
        this.HasActivationIssue = false;
        this.HasConnectionIssue = false;

        if (!String.IsNullOrWhiteSpace(this.Id))
        {
          this.HasKeyIssue = true;
        }
        else
        {
          this.HasKeyIssue = false;
        }
      }
    }

    private void NotifyPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
