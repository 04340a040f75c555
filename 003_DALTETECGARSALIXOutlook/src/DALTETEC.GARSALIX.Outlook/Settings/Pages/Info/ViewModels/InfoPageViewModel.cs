using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Info.ViewModels
{
    public class InfoPageViewModel : ViewModel
    {

        private string productName;
        private string productVersion;
        private string productCopyright;

        public InfoPageViewModel(IConfigurationService configurationService)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            // Each attribute is read as element 0 of the array GetCustomAttributes returns for its
            // type. The matching property is set only when that element casts to the attribute
            // type.
            AssemblyProductAttribute productAttribute = 
                executingAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0] as AssemblyProductAttribute;
            if (productAttribute != null)
            {
                this.ProductName = productAttribute.Product;
            }

            AssemblyInformationalVersionAttribute versionAttribute =
                executingAssembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)[0] as AssemblyInformationalVersionAttribute;
            if (versionAttribute != null)
            {
                // Appends the process bitness from the pointer size. IntPtr.Size 8 gives 8 * 8 =
                // 64, so version "X" shows as "X (64-Bit)"; a 32-bit process gives "(32-Bit)".
                this.ProductVersion = string.Format("{0} ({1}-Bit)", versionAttribute.InformationalVersion, IntPtr.Size * 8);
            }

            AssemblyCopyrightAttribute copyrightAttribute =
                executingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0] as AssemblyCopyrightAttribute;
            if (copyrightAttribute != null)
            {
                this.ProductCopyright = copyrightAttribute.Copyright;
            }

            ConfigurationProvider configurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();
            this.ProductInfoLinkTitle = configurationProvider.SettingsInfoProductInfoLinkTitle;
            this.ProductInfoLinkUrl = configurationProvider.SettingsInfoProductInfoLinkUrl;
            // A blank title with a non-blank URL shows the URL itself as the link text; a blank
            // URL leaves the title as configured.
            if (string.IsNullOrWhiteSpace(this.ProductInfoLinkTitle) && !string.IsNullOrWhiteSpace(this.ProductInfoLinkUrl))
            {
                this.ProductInfoLinkTitle = this.ProductInfoLinkUrl;
            }
            
            this.AppInfos = new ObservableCollection<AppInfoViewModel>();
            try
            {
                // Each IAppInfo the service locator returns gets a view model. If resolving or
                // enumerating fails, the catch leaves whatever was added before the failure,
                // possibly nothing.
                IEnumerable<IAppInfo> appInfos = DALTETEC.GARSALIX.Infrastructure.Composition.ServiceLocator.Current.GetAllInstances<IAppInfo>();

                foreach (IAppInfo appInfo in appInfos)
                {
                    this.AppInfos.Add(new AppInfoViewModel(appInfo));
                }
            }
            catch {}
            
            this.OpenProductInfoLinkCommand = new Command(this.OpenProductInfoLinkCommandExecute, this.OpenProductInfoLinkCommandCanExecute);
        }

        /// <summary>
        /// These setters raise change notification only when the new string differs from the old
        /// one under ordinal comparison.
        /// </summary>
        public string ProductName
        {
            get { return this.productName; }
            set
            {
                if (this.productName != value)
                {
                    this.productName = value;
                    this.NotifyPropertyChanged("ProductName");
                }
            }
        }

        public string ProductVersion
        {
            get { return this.productVersion; }
            set
            {
                if (this.productVersion != value)
                {
                    this.productVersion = value;
                    this.NotifyPropertyChanged("ProductVersion");
                }
            }
        }

        public string ProductCopyright
        {
            get { return this.productCopyright; }
            set
            {
                if (this.productCopyright != value)
                {
                    this.productCopyright = value;
                    this.NotifyPropertyChanged("ProductCopyright");
                }
            }
        }

        public string ProductInfoLinkTitle 
        { 
            get; 
            private set; 
        }

        public string ProductInfoLinkUrl 
        { 
            get; 
            private set; 
        }

        public ObservableCollection<AppInfoViewModel> AppInfos
        {
            get; 
            private set;
        }

        public Command OpenProductInfoLinkCommand { get; private set; }

        /// <summary>
        /// A null or whitespace-only URL disables the command, so bound controls stay disabled when
        /// no link is configured.
        /// </summary>
        private bool OpenProductInfoLinkCommandCanExecute(object param)
        {
            return !string.IsNullOrWhiteSpace(this.ProductInfoLinkUrl);
        }

        private void OpenProductInfoLinkCommandExecute(object param)
        {
            try
            {
                // The URL is passed straight to Process.Start. Any exception from starting it is
                // swallowed, so a failed launch has no visible effect.
                Process.Start(this.ProductInfoLinkUrl);
            }
            catch {}
        }
    }
}
