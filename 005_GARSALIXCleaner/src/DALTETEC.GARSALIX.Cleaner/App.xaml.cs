/*
 * Allows one running instance, composes the services, then either shows the Shell window or, when
 * configuration turns the progress dialog off, runs the clean command at once without a window.
 */
using System.Windows;

using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Cleaner.Views;

namespace DALTETEC.GARSALIX.Cleaner
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            // The count includes this process, so a count above one means another instance with
            // the same process name is running.
            if (System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName).Length > 1)
            {
                System.Windows.Application.Current.Shutdown();
                // Shutdown does not end this method, so the return is needed to skip the rest.
                return;
            }

            // Construction sets up the service locator used below, and Run starts the
            // configuration service before its settings are read.
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();

            var configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();
            var configurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();

            var shell = ServiceLocator.Current.GetInstance<Shell>();
            if (configurationProvider.ShowProgressDialogWhileCleaning)
            {
                shell.Show();
            }
            else
            {
                if (shell.ViewModel.CleanCommand.CanExecute(null))
                {
                    shell.ViewModel.CleanCommand.Execute(null);
                }
            }
        }
    }
}
