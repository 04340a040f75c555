/*
 * Logs messages and exceptions for the add-in. An exception message opens an error report window.
 * When developer mode is on, every message is also appended to a daily text file. The
 * configuration is read lazily on the first Log call that runs on the dispatcher thread. A call
 * made on any other thread is passed synchronously to the dispatcher. Every failure inside logging
 * is swallowed, so logging never throws to the caller once a message string exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Threading;

namespace DALTETEC.GARSALIX.Outlook.Diagnostics.Services
{
    /// <summary>
    /// Provides a logging mechanism for Outlook add-in core.
    /// </summary>
    public sealed class LoggerService : ILoggerService, ILogger
    {
        #region Fields

        /// <summary>
        /// This stays false until the configuration is read, so no file is written before then.
        /// </summary>
        private bool enableDeveloperMode;
        private string logFolderPath;

        private bool isRunning;
        /// <summary>
        /// Set only after both configuration values are read. If reading throws, it stays false and
        /// the read is retried on the next Log call.
        /// </summary>
        private bool isSet;

        /// <summary>
        /// Serializes file appends in SaveLogMessage.
        /// </summary>
        private object syncLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerService" /> class.
        /// </summary>
        public LoggerService()
        {
            // The logger runs from creation, but the configuration is still read only on the first
            // Log call.
            this.Run();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Marks the logger as running.
        /// </summary>
        public void Run()
        {
            try
            {
                this.isRunning = true;                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a message to the log file.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public void Log(string message)
        {
            this.Log(message, Category.Info, Priority.None);
        }

        /// <summary>
        /// Writes a message to the log file.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        /// <param name="category">Category of action.</param>
        public void Log(string message, Category category)
        {
            this.Log(message, category, Priority.None);
        }

        /// <summary>
        /// Writes a message to the log file.
        /// </summary>
        /// <param name="exception">Exception instance.</param>
        public void Log(Exception exception)
        {
            // Exceptions are logged with High priority, and ToString includes the stack trace. A
            // null exception throws here, before any of the guarded code runs.
            this.Log(exception.ToString(), Category.Exception, Priority.High);
        }

        /// <summary>
        /// Writes a message to the log file.
        /// </summary>
        /// <param name="exception">Exception instance.</param>
        /// <param name="priority">The priority of action.</param>
        public void Log(Exception exception, Priority priority)
        {
            this.Log(exception.ToString(), Category.Exception, priority);
        }

        /// <summary>
        /// Writes a message to the log file.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        /// <param name="category">Category of action.</param>
        /// <param name="priority">The priority of action.</param>
        public void Log(string message, Category category, Priority priority)
        {
            // The message is handled here only on the dispatcher's own thread. With no dispatcher
            // at all, it is dropped without trace.
            if (DispatcherHelper.CurrentDispatcher != null && DispatcherHelper.CurrentDispatcher.CheckAccess())
            {
                // Only Exception has a visible effect. Every category, including Exception, then
                // goes on to the file step below.
                switch (category)
                {
                    case Category.Exception:
                        {
                            // The window is shown whether or not developer mode is on.
                            ShowErrorReportWindow(message);

                            break;
                        }
                    case Category.Debug:
                        {
                            break;
                        }
                    case Category.Info:
                        {
                            break;
                        }
                    case Category.Warn:
                        {
                            break;
                        }
                }

                try
                {
                    if (this.isRunning && !this.isSet)
                    {
                        try
                        {
                            IConfigurationService configurationService = ServiceLocator.Current.GetInstance<IConfigurationService>();
                            ConfigurationProvider configurationProvider = configurationService.GetConfigurationProvider<ConfigurationProvider>();

                            this.enableDeveloperMode = configurationProvider.DiagnosticsEnableDeveloperMode;
                            this.logFolderPath = configurationService.LogsPath;

                            this.isSet = true;
                        }
                        catch
                        {
                        }
                    }

                    // With developer mode off, or the configuration not yet read, nothing is
                    // written.
                    if (this.enableDeveloperMode)
                    {
                        this.SaveLogMessage(message, category, priority);
                    }
                }
                catch
                {
                }
            }
            else if (DispatcherHelper.CurrentDispatcher != null)
            {
                // Invoke blocks the calling thread until Log finishes. On re-entry CheckAccess is
                // true, so the first branch runs.
                DispatcherHelper.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        this.Log(message, category, priority);
                    }));
            }
        }

        private void ShowErrorReportWindow(string errorReport)
        {
            try
            {
                Views.ErrorReportWindow errorReportWindow = ServiceLocator.Current.GetInstance<Views.ErrorReportWindow>();

                errorReportWindow.ViewModel.ErrorReport = errorReport;

                // Show is non-modal, so Log returns without waiting for the window to close.
                errorReportWindow.Show();
            }
            catch
            {
            }
        }

        private void SaveLogMessage(string message, Category category, Priority priority)
        {
            string logMessage;            

            lock (this.syncLock)
            {
                try
                {
                    // For example, Category.Exception, Priority.High and the message "x" give
                    // "[EXCEPTION] \r\nPriority: HIGH \r\nDetails: x\r\n\r\n".
                    logMessage = string.Format(
                        "[{0}] \r\nPriority: {1} \r\nDetails: {2}\r\n\r\n",
                        category.ToString().ToUpper(),
                        priority.ToString().ToUpper(),
                        message);

                    // This makes one file per day, named with day, month and four-digit year.
                    // AppendAllText creates the file if it is missing. A null folder path or a
                    // missing folder throws, and the catch below swallows it.
                    File.AppendAllText(Path.Combine(this.logFolderPath, string.Format("Developer_Mode_Log_{0:dd_MM_yyyy}.txt", DateTime.Today)), logMessage);
                }
                catch
                {
                }
            }
        }

        #endregion
    }
}
