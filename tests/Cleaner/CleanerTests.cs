/*
 * Exercises the Cleaner's composed services without its window. Each test starts the configuration
 * through TestComposition with the Cleaner's ConfigurationProvider and ShellViewModel, then drives
 * either the ShellViewModel's CleanCommand or the configuration provider. The clean tests first
 * remove the product's temp root, run the command, and wait for the file system. They then pump
 * this thread's dispatcher once, so the progress callbacks queued there run; the callback that
 * reaches WPF ends the pump with an exception naming PresentationFramework. The settings test
 * saves through one configuration service and reads the values back through a second one started
 * afterwards.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;

using ConfigurationProvider = DALTETEC.GARSALIX.Cleaner.ConfigurationProvider;
using DALTETEC.GARSALIX.Cleaner.ViewModels;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.IO;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Cleaner
{
    /// <summary>
    /// The Cleaner as its Bootstrapper joins it, up to the WPF-only steps (theme service, window, message box).
    /// </summary>
    public class CleanerTests
    {
        /// <summary>
        /// Called at the start of each test, and a second time in the settings test to play the
        /// next run of the program.
        /// </summary>
        private static IConfigurationService StartConfiguration()
        {
            return TestComposition.StartConfiguration(typeof(ConfigurationProvider), typeof(ShellViewModel));
        }

        [Fact]
        public void Clean_job_empties_the_temp_folder_and_keeps_it()
        {
            var configurationService = StartConfiguration();
            // Removing the temp root first keeps entries left by other tests out of the counts
            // asserted below.
            DeleteTempFolder();
            var tempPath = configurationService.TempPath;
            // Five entries in all: folders a and a/b, plus top.txt, a/b/deep.txt and the read-only
            // a/locked.txt. The progress assertions expect exactly 5, so adding an entry here
            // changes that number.
            Directory.CreateDirectory(Path.Combine(tempPath, "a", "b"));
            File.WriteAllText(Path.Combine(tempPath, "top.txt"), "x");
            File.WriteAllText(Path.Combine(tempPath, "a", "b", "deep.txt"), "x");
            var readOnly = Path.Combine(tempPath, "a", "locked.txt");
            File.WriteAllText(readOnly, "x");
            // The read-only attribute makes a plain File.Delete fail on Windows, so this entry
            // checks that the job still removes such a file.
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);

            var viewModel = ServiceLocator.Current.GetInstance<ShellViewModel>();
            Assert.True(viewModel.CleanCommand.CanExecute(null));
            viewModel.CleanCommand.Execute(null);

            // The job runs off this thread, so the test polls for up to ten seconds until the
            // folder is empty.
            Assert.True(SpinWait.SpinUntil(() => Directory.GetFileSystemEntries(tempPath).Length == 0, TimeSpan.FromSeconds(10)));
            Assert.True(Directory.Exists(tempPath));

            // Progress reaches the view model on the dispatcher; completion then shuts the application down, which needs WPF.
            Thread.Sleep(1000);
            Assert.Contains("PresentationFramework", RunQueuedCallbacks().ToString());
            // Both values equal the five entries created above: counted first, then all deleted.
            Assert.Equal(5, viewModel.ProgressMaximum);
            Assert.Equal(5, viewModel.ProgressValue);
        }

        [Fact]
        public void Missing_temp_folder_ends_as_an_empty_folder()
        {
            var configurationService = StartConfiguration();
            DeleteTempFolder();

            var viewModel = ServiceLocator.Current.GetInstance<ShellViewModel>();
            viewModel.CleanCommand.Execute(null);
            Thread.Sleep(1000);

            // The job counts nothing to delete and completes; completion shuts the application down, which needs WPF.
            Assert.Contains("PresentationFramework", RunQueuedCallbacks().ToString());
            // With no folder there is nothing to count, so the maximum stays 0.
            // GetFileSystemEntries would throw on a missing directory, so the next line also
            // proves the folder exists again.
            Assert.Equal(0, viewModel.ProgressMaximum);
            Assert.Empty(Directory.GetFileSystemEntries(configurationService.TempPath));
        }

        /// <summary>Other tests leave files in the product's temp folder: each clean starts from none.</summary>
        private static void DeleteTempFolder()
        {
            // The guard is needed because Directory.Delete throws on a path that does not exist.
            if (Directory.Exists(TempFolderHelper.GetTempRootFolderPath()))
            {
                Directory.Delete(TempFolderHelper.GetTempRootFolderPath(), true);
            }
        }

        /// <summary>
        /// Runs what the command queued on this thread's dispatcher; returns the exception the first failing callback threw.
        /// </summary>
        private static Exception RunQueuedCallbacks()
        {
            // The frame is stopped by a Background-priority callback, so callbacks queued at
            // higher priority run first. PushFrame then returns, or throws the first failing
            // callback's exception; Record.Exception hands that exception back, or null when none
            // threw.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            return Record.Exception(() => Dispatcher.PushFrame(frame));
        }

        [Fact]
        public void Settings_saved_are_read_back_by_the_next_run()
        {
            var configurationService = StartConfiguration();
            var settings = configurationService.GetConfigurationProvider<ConfigurationProvider>();
            // The settings file is ConfigurationPath plus the provider's Name and ".config".
            // Deleting it makes Run start from default values, which the three assertions below
            // check.
            var file = Path.Combine(configurationService.ConfigurationPath, settings.Name + ".config");
            File.Delete(file);
            configurationService.Run();
            settings = configurationService.GetConfigurationProvider<ConfigurationProvider>();
            Assert.False(settings.CleanAtStartup);
            Assert.False(settings.CleanOnExit);
            Assert.True(settings.ShowProgressDialogWhileCleaning);

            settings.CleanAtStartup = true;
            settings.ShowProgressDialogWhileCleaning = false;
            // Save writes the two changed values. The next start reads them back, while
            // CleanOnExit, left untouched, keeps its default false.
            configurationService.Save();

            var next = StartConfiguration().GetConfigurationProvider<ConfigurationProvider>();
            Assert.True(next.CleanAtStartup);
            Assert.False(next.CleanOnExit);
            Assert.False(next.ShowProgressDialogWhileCleaning);
            // Removing the file again lets other tests start from the defaults.
            File.Delete(file);
        }
    }
}
