/*
 * Runs a cleaning pass that deletes everything under the configured temp path through an
 * AsyncCommand, reports progress through bound properties and shuts the application down when done
 * or on error. Load creates a fresh cancellation source and starts the clean. Unload cancels
 * through that same source, which the clean loop checks before every deletion. When cleaning is
 * started without Load, the clean creates the source itself.
 */
using System;
using System.Threading;
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel.Composition;

using DALTETEC.GARSALIX.Infrastructure;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
using DALTETEC.GARSALIX.Infrastructure.Threading;

namespace DALTETEC.GARSALIX.Cleaner.ViewModels
{
    public class ShellViewModel : ViewModel
    {
        private int progressMinimum = 0;
        private int progressMaximum = 0;
        private int progressValue = 0;

        public ShellViewModel(IConfigurationService configurationService)
        {
            ConfigurationService = configurationService;

            // Minimum and value already equal their field defaults, so only the change to a
            // maximum of 1 raises a notification. That gives the bar a non-empty range until the
            // entry count is known.
            this.ProgressMinimum = 0;
            this.ProgressValue = 0;
            this.ProgressMaximum = 1;

            LoadCommand = new Command(LoadCommandExecute, LoadCommandCanExecute);
            UnloadCommand = new Command(UnloadCommandExecute, UnloadCommandCanExecute);

            CleanCommand = new AsyncCommand(
                CleanCommandExecute, 
                CleanCommandCanExecute, 
                CleanCommandOnCancel, 
                CleanCommandOnError);
        }

        public IConfigurationService ConfigurationService { get; private set; }

        public CancellationTokenSource CancellationTokenSource { get; private set; }

        public int ProgressMinimum
        {
            get { return progressMinimum; }
            set
            {
                if (progressMinimum != value)
                {
                    progressMinimum = value;
                    NotifyPropertyChanged("ProgressMinimum");
                }
            }
        }

        public int ProgressMaximum
        {
            get { return progressMaximum; }
            set
            {
                if (progressMaximum != value)
                {
                    progressMaximum = value;
                    NotifyPropertyChanged("ProgressMaximum");
                }
            }
        }

        public int ProgressValue
        {
            get { return progressValue; }
            set
            {
                if (progressValue != value)
                {
                    progressValue = value;
                    NotifyPropertyChanged("ProgressValue");
                }
            }
        }

        private bool LoadCommandCanExecute(object param)
        {
            return true;
        }

        private void LoadCommandExecute(object param)
        {
            //
            // Initializes the cancellation token source.
            //
            this.CancellationTokenSource = new CancellationTokenSource();
            
            //
            // Invoke the clean command.
            //
            if (CleanCommand.CanExecute(null))
            {
                CleanCommand.Execute(null);
            }
        }

        private bool UnloadCommandCanExecute(object param)
        {
            return true;
        }

        private void UnloadCommandExecute(object param)
        {
            // Cancels the source that the running clean's token came from, so the loop stops at
            // its next check.
            this.CancellationTokenSource.Cancel();
        }

        public AsyncCommand CleanCommand { get; private set; }

        private bool CleanCommandCanExecute(object param)
        {
            return true;
        }

        private void CleanCommandExecute(object param)
        {
            //
            // Retrieves the clean async command.
            //
            var cleanCommand = this.CleanCommand;

            //
            // Retrieves the cancellation token
            //
            if (this.CancellationTokenSource == null)
            {
                // Needed when the clean is executed directly, as at startup without the progress
                // dialog, where Load never ran.
                this.CancellationTokenSource = new CancellationTokenSource();
            }

            var cancellationToken = this.CancellationTokenSource.Token;

            //
            // Retrieves the temp path from configuration.
            //
            var tempPath = ConfigurationService.TempPath;

            //
            // Prepares the progress bar.
            //
            var directoryInfo = new DirectoryInfo(tempPath);
            // The whole tree is listed before any deletion. A missing temp directory throws
            // DirectoryNotFoundException here, before any progress is reported.
            var tempFileSystemInfos = directoryInfo.GetFileSystemInfos("*", SearchOption.AllDirectories);

            cleanCommand.OnProgressChanged(() =>
            {
                // Replaces the placeholder maximum of 1 with the entry count. For example, 3
                // entries give a maximum of 3, and the loop below raises ProgressValue from 0 to
                // 3.
                this.ProgressMaximum = tempFileSystemInfos.Length;
            });

            //
            // Iterates in the temporary directory removing all temporary files.
            //
            for (int i = tempFileSystemInfos.Length - 1; i > -1; i--)
            {
                // Walking the list backwards aims to delete a directory's contents before the
                // directory itself, since Delete on a DirectoryInfo is not recursive and fails
                // while the directory still has entries. Cancellation throws
                // OperationCanceledException here, and entries already deleted stay deleted.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var fileSystemInfo = tempFileSystemInfos[i];
                    // Clearing attributes such as read-only lets Delete succeed on protected
                    // files. Any failure is ignored and the entry is skipped.
                    fileSystemInfo.Attributes = System.IO.FileAttributes.Normal;
                    fileSystemInfo.Delete();
                }
                catch
                {
                }
                finally
                {
                    // Runs in finally, so skipped entries still advance the bar and ProgressValue
                    // reaches the entry count.
                    cleanCommand.OnProgressChanged(() =>
                    {
                        this.ProgressValue += 1;
                    });
                }
            }

            //
            // Thread waiting for perceived user experience.
            //
            System.Threading.Thread.Sleep(500);
            
            //
            // Notify the command is completed.
            //
            cleanCommand.OnCompleted(CleanCommandOnExecuted);
        }

        private void CleanCommandOnExecuted()
        {
            Application.Current.Shutdown(0);
        }

        private void CleanCommandOnError(Exception error)
        {
            System.Windows.MessageBox.Show(error.ToString());
            // Errors also end the process with exit code 0, after showing the full exception text.
            Application.Current.Shutdown(0);
        }

        private void CleanCommandOnCancel()
        {
        }

        public Command CloseCommand { get; set; }
    }
}
