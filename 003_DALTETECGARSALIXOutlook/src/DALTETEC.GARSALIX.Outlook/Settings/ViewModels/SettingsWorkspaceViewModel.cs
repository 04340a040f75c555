using System;
using System.Collections.ObjectModel;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Localization;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Info;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy;

namespace DALTETEC.GARSALIX.Outlook.Settings.ViewModels
{
	/// <summary>
	/// Represents the settings workspace viewmodel.
	/// </summary>
	public class SettingsWorkspaceViewModel : ViewModel
	{
		#region " Constructors "

		/// <summary>
		/// Construct a SettingsWorkspaceViewModel object.
		/// </summary>
		public SettingsWorkspaceViewModel(IConfigurationService configurationService, ILocalizationService localizationService)
		{
			ConfigurationService = configurationService;
			LocalizationService = localizationService;

			// general pages
			GeneralPages = new ObservableCollection<SettingsPageViewModel>();
			// The order of these pages is the display order. Load selects the first one,
			// Appearance. These pages are built directly and are not resolved from the container.
			GeneralPages.Add(new SettingsPageViewModel(new AppearanceSettingsPage()));
			GeneralPages.Add(new SettingsPageViewModel(new PrivacySettingsPage()));
			GeneralPages.Add(new SettingsPageViewModel(new InfoSettingsPage()));

			// app pages
			AppPages = new ObservableCollection<SettingsPageViewModel>();

			// Every ISettingsPage the locator returns becomes an app page. An empty result leaves
			// AppPages empty.
			var appPages = ServiceLocator.Current.GetAllInstances<ISettingsPage>();
			foreach (ISettingsPage appPage in appPages)
			{
				AppPages.Add(new SettingsPageViewModel(appPage));
			}

			// load
			LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
			UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);
			SelectPageCommand = new Command(SelectPageCommandExecute, SelectPageCommandCanExecute);
			ShowPageViewCommand = new Command(ShowPageViewCommandExecute, ShowPageViewCommandCanExecute);
		}

		#endregion

		#region " Properties "

		public IConfigurationService ConfigurationService { get; private set; }
		public ILocalizationService LocalizationService { get; private set; }

		public ObservableCollection<SettingsPageViewModel> GeneralPages { get; private set; }
		public ObservableCollection<SettingsPageViewModel> AppPages { get; private set; }

		private SettingsPageViewModel selectedPage;
		public SettingsPageViewModel SelectedPage
		{
			get
			{
				return selectedPage;
			}

			set
			{
				if (selectedPage != value)
				{
					selectedPage = value;
					NotifyPropertyChanged("SelectedPage");
				}
			}
		}

		public Command SelectPageCommand { get; private set; }
		public Command ShowPageViewCommand { get; private set; }

		#endregion

		#region " Commands "

		/// <summary>
		/// Can execute the load command.
		/// </summary>
		/// <param name="param">Param.</param>
		/// <returns><c>true</c> if command can be executed, <c>false</c> otherwise.</returns>
		private bool LoadCommandCanExecute(object param)
		{
			return true;	
		}

		/// <summary>
		/// Execute the load command.
		/// </summary>
		/// <param name="param">Param.</param>
		private void LoadCommandExecute(object param)
		{
			// Load adds the locale handler and Unload removes it. Running Load twice without
			// Unload adds the handler twice, and skipping Unload leaves the service holding this
			// view model.
			try
			{
				// subscribe to locale change event
				LocalizationService.OnLocaleChanged += LocalizationService_OnLocaleChanged;

				// select the first general page
				if (GeneralPages.Count > 0)
				{
					var generalPage = GeneralPages[0];
					if (SelectPageCommand.CanExecute(generalPage))
						SelectPageCommand.Execute(generalPage);
				}
			}
			catch (Exception exception)
			{
				Logger.Current.Log(exception.ToString(), Category.Exception, Priority.High);
			}
		}

		/// <summary>
		/// Can execute the unload command.
		/// </summary>
		/// <param name="param">Param.</param>
		/// <returns><c>true</c> if command can be executed, <c>false</c> otherwise.</returns>
		private bool UnloadCommandCanExecute(object param)
		{
			return true;
		}

		/// <summary>
		/// Execute the unload command.
		/// </summary>
		/// <param name="param">Param.</param>
		private void UnloadCommandExecute(object param)
		{
			// Exceptions are logged and not rethrown, so a failed save is not reported to the
			// command's caller.
			try
			{
				// unsubscribe to locale change event
				LocalizationService.OnLocaleChanged -= LocalizationService_OnLocaleChanged;

				// configuration needs to be saved
				// the save method will detect if the configuration provider can be saved
				// this will avoid unnecessary saves when configuration is not needed
				ConfigurationService.Save();
			}
			catch (Exception exception)
			{
				Logger.Current.Log(exception.ToString(), Category.Exception, Priority.High);
			}
		}

		/// <summary>
		/// Can execute the select page command.
		/// </summary>
		/// <param name="param">Param.</param>
		/// <returns><c>true</c> if command can be executed, <c>false</c> otherwise.</returns>
		private bool SelectPageCommandCanExecute(object param)
		{
			return true;
		}

		/// <summary>
		/// Execute the select page command.
		/// </summary>
		/// <param name="param">Param.</param>
		private void SelectPageCommandExecute(object param)
		{
			// The old page is deselected first. A null or non-SettingsPageViewModel parameter
			// leaves nothing selected and leaves CurrentPageName unchanged.
			if (SelectedPage != null)
			{
				SelectedPage.IsSelected = false;
				SelectedPage = null;
			}

			SelectedPage = param as SettingsPageViewModel;

			if (SelectedPage != null)
			{
				SelectedPage.IsSelected = true;

				// The page's ViewContract becomes CurrentPageName, which decides the view that is
				// shown.
				if (ShowPageViewCommand.CanExecute(SelectedPage.SettingsPage.ViewContract))
					ShowPageViewCommand.Execute(SelectedPage.SettingsPage.ViewContract);
			}
		}

		private object currentPageName;
		public object CurrentPageName
		{
			get
			{
				return currentPageName;
			}
			set
			{
				// There is no equality check, so reselecting the same page raises CurrentPageName
				// again.
				currentPageName = value;
				NotifyPropertyChanged("CurrentPageName");
			}
		}

		/// <summary>
		/// Can execute the show page view command.
		/// </summary>
		/// <param name="param">Param.</param>
		/// <returns><c>true</c> if command can be executed, <c>false</c> otherwise.</returns>
		private bool ShowPageViewCommandCanExecute(object param)
		{
			return true;
		}

		/// <summary>
		/// Execute the show page view command.
		/// </summary>
		/// <param name="param">Param.</param>
		private void ShowPageViewCommandExecute(object param)
		{
			CurrentPageName = param;
		}

		#endregion

		#region " Event Handling "

		/// <summary>
		/// Locale changed event handler.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		private void LocalizationService_OnLocaleChanged(object sender, EventArgs e)
		{
			// update pages
			foreach (var settingsPage in GeneralPages)
			{
				// The parameterless notification is raised on every page so localized texts rebind
				// after the locale changes.
				settingsPage.NotifyPropertyChanged();
			}

			foreach (var settingsPage in AppPages)
			{
				settingsPage.NotifyPropertyChanged();
			}
		}

		#endregion

	}
}
