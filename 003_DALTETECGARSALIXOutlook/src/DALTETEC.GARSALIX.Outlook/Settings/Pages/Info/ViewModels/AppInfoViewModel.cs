using DALTETEC.GARSALIX.Infrastructure.MVVM;

namespace DALTETEC.GARSALIX.Outlook.Settings.Pages.Info.ViewModels
{
	/// <summary>
	/// Represents the app info viewmodel.
	/// </summary>
	public sealed class AppInfoViewModel : ViewModel
	{
		#region " Constructors "

		/// <summary>
		/// Construct a AppInfoViewModel object.
		/// </summary>
		public AppInfoViewModel(IAppInfo appInfo)
		{
			AppInfo = appInfo;
		}

		#endregion

		#region " Properties "

		/// <summary>
		/// Gets or sets the app info.
		/// </summary>
		public IAppInfo AppInfo
		{
			get
			{
				return appInfo;
			}

			set
			{
				// This is a reference comparison. Assigning the same instance raises no
				// notification.
				if (appInfo != value)
				{
					appInfo = value;
					NotifyPropertyChanged("AppInfo");
				}
			}
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name
		{
			get { return AppInfo.Name; }
		}

		/// <summary>
		/// Gets the version.
		/// </summary>
		public string Version
		{
			get { return AppInfo.Version; }
		}

		/// <summary>
		/// Gets the copyright.
		/// </summary>
		public string Copyright
		{
			get { return AppInfo.Copyright; }
		}

		#endregion

		#region " Fields "

		private IAppInfo appInfo;

		#endregion
	}
}
