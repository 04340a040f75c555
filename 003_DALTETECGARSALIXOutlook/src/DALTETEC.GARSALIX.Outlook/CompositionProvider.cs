/*
 * Registers the add-in's services, windows, settings pages and task pane with the composition
 * container, then merges the icon and string resource dictionaries into the WPF application
 * resources. Service interfaces are mapped to implementations with a singleton policy, so every
 * resolve of the same interface returns one shared instance. Views and view models are registered
 * by concrete type only. The resource step dereferences Application.Current, so a WPF Application
 * must exist before ComposeParts runs.
 */
using System;
using System.Windows;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Outlook.Diagnostics;
using DALTETEC.GARSALIX.Outlook.Diagnostics.Services;
using DALTETEC.GARSALIX.Outlook.Diagnostics.ViewModels;
using DALTETEC.GARSALIX.Outlook.Diagnostics.Views;
using DALTETEC.GARSALIX.Outlook.Settings;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance.ViewModels;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Appearance.Views;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Info;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Info.ViewModels;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Info.Views;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy.ViewModels;
using DALTETEC.GARSALIX.Outlook.Settings.Pages.Privacy.Views;
using DALTETEC.GARSALIX.Outlook.Settings.Services;
using DALTETEC.GARSALIX.Outlook.Settings.ViewModels;
using DALTETEC.GARSALIX.Outlook.Settings.Views;
using DALTETEC.GARSALIX.Outlook.Support;
using DALTETEC.GARSALIX.Outlook.Support.Services;
using DALTETEC.GARSALIX.Outlook.TaskPane.ViewModels;
using DALTETEC.GARSALIX.Outlook.TaskPane.Views;

namespace DALTETEC.GARSALIX.Outlook
{
	/// <summary>
	/// Implements the local composite provider.
	/// </summary>
	public sealed class CompositionProvider : ICompositionProvider
	{
		#region " Methods "

		/// <summary>
		/// Declare the composite typing information.
		/// </summary>
		/// <param name="compositionContainer">Composite container.</param>
		public void ComposeParts(ICompositionContainer compositionContainer)
		{
			// configuration
			compositionContainer.RegisterType(typeof(IConfigurationProvider), typeof(ConfigurationProvider), CreationPolicy.Singleton);

			// diagnostics
			compositionContainer.RegisterType(typeof(ILoggerService), typeof(LoggerService), CreationPolicy.Singleton);
			// Registered without a creation policy argument, so its lifetime is whatever the
			// container uses by default; the same holds for each view and view model registered
			// below.
			compositionContainer.RegisterType(typeof(ErrorReportWindow));
			compositionContainer.RegisterType(typeof(ErrorReportWindowViewModel));

			// settings
			compositionContainer.RegisterType(typeof(ISettingsService), typeof(SettingsService), CreationPolicy.Singleton);
			compositionContainer.RegisterType(typeof(SettingsWorkspace));
			compositionContainer.RegisterType(typeof(SettingsWorkspaceViewModel));

			// appearance
			compositionContainer.RegisterType(typeof(AppearanceSettingsPage));
			// Registering the view lets the container build it through its constructor marked
			// PreferredConstructor, which takes the view model registered next.
			compositionContainer.RegisterType(typeof(AppearancePageView));
			compositionContainer.RegisterType(typeof(AppearancePageViewModel));

			// info
			compositionContainer.RegisterType(typeof(InfoSettingsPage));
			compositionContainer.RegisterType(typeof(InfoPageView));
			compositionContainer.RegisterType(typeof(InfoPageViewModel));

			// privacy
			compositionContainer.RegisterType(typeof(PrivacySettingsPage));
			compositionContainer.RegisterType(typeof(PrivacyPageView));
			compositionContainer.RegisterType(typeof(PrivacyPageViewModel));

			// support
			compositionContainer.RegisterType(typeof(ISupportService), typeof(SupportService), CreationPolicy.Singleton);

			// task pane
			compositionContainer.RegisterType(typeof(TaskPaneView));
			compositionContainer.RegisterType(typeof(TaskPaneViewModel));

			// icons and strings resources, merged on the application's thread (composition runs on the loader thread)
			Application.Current.Dispatcher.Invoke(new Action(delegate
			{
				// Setting Source loads the XAML at once. A bad pack path throws inside the
				// delegate, and Dispatcher.Invoke rethrows it to the caller, so ComposeParts
				// fails.
				var iconsResources = new ResourceDictionary { Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.Outlook;component/Assets/Icons.xaml") };
				Application.Current.Resources.MergedDictionaries.Add(iconsResources);
				// Strings are merged after icons; in MergedDictionaries a later dictionary wins
				// when two share a key.
				var stringsResources = new ResourceDictionary { Source = new Uri("pack://application:,,,/DALTETEC.GARSALIX.Outlook;component/Assets/Resources/Strings.xaml") };
				Application.Current.Resources.MergedDictionaries.Add(stringsResources);
			}));
		}

		/// <summary>
		/// Required by ICompositionProvider and left empty, so no work follows composition.
		/// </summary>
		public void OnCompositionComplete(ICompositionContainer compositionContainer)
		{
			// do nothing
		}

		#endregion
	}
}
