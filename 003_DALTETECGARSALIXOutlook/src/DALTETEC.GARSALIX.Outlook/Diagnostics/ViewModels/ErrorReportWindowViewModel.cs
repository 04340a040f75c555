/*
 * View model for the error report window. It holds the report text and raises change notification
 * only when the text really changes. Its send command first runs CloseCommand when one is set and
 * can execute. It then asks MapiUtility to create and show a mail carrying the report, using the
 * support address from the Outlook ConfigurationProvider. Any exception during sending is
 * swallowed, so a failure leaves no trace here.
 */
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Outlook.Utilities;
namespace DALTETEC.GARSALIX.Outlook.Diagnostics.ViewModels
{
	public class ErrorReportWindowViewModel : ViewModel
	{
		private string errorReport;
		public ErrorReportWindowViewModel(IConfigurationService configurationService)
		{
			this.ConfigurationService = configurationService;
			this.ConfigurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();
			this.SendErrorReportCommand = new Command(SendErrorReportCommandExecute, SendErrorReportCommandCanExecute);
		}
		public IConfigurationService ConfigurationService
		{
			get;
			private set;
		}
		public ConfigurationProvider ConfigurationProvider
		{
			get;
			private set;
		}
		public string ErrorReport
		{
			get
			{
				return this.errorReport;
			}
			set
			{
				if (this.errorReport != value)
				{
					this.errorReport = value;
					NotifyPropertyChanged("ErrorReport");
				}
			}
		}
		public Command SendErrorReportCommand
		{
			get;
			private set;
		}
		public Command CloseCommand
		{
			get;
			set;
		}
		private bool SendErrorReportCommandCanExecute(object param)
		{
			return true;
		}
		private void SendErrorReportCommandExecute(object param)
		{
			try
			{
				// CloseCommand is assigned from outside; when it is null, the window stays open
				// while the mail appears.
				if (CloseCommand != null && CloseCommand.CanExecute(null))
				{
					CloseCommand.Execute(null);
				}
				MapiUtility.Current.CreateAndDisplayMail(ErrorReport, null, null, ConfigurationProvider.SupportEmailAddress, "Office 2 SharePoint - Error Report");
			}
			catch { }
		}
	}
}
