/*
 * Bootstraps the Outlook add-in and tears it down again. The constructor checks its arguments and
 * runs Initialize on the calling thread, which sets up the dispatcher, a composition container
 * exposed through ServiceLocator, a logger, the SafeApplication wrapper and the Office theme
 * manager. Initialize then sets the state to Initialized, and the CurrentState setter reacts by
 * starting a background STA thread. That thread loads composable assemblies from the add-in folder
 * and runs the configuration, localization and theme services. It then hands control to the
 * dispatcher thread, which starts keyboard input, applies the theme setting, marks the add-in
 * Loaded and may launch the cleaner. Shutdown releases these pieces in a fixed order and swallows
 * any failure.
 */
using System;

using System.IO;
using System.Reflection;

using System.Threading;

using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

using Microsoft.Windows.Shell;

using Microsoft.Office.Core;

using Microsoft.Office.Interop.Outlook;
using System.Windows.Interactivity;

using DALTETEC.GARSALIX.Outlook.Diagnostics.Services;

using DALTETEC.GARSALIX.Outlook.Core;




using DALTETEC.GARSALIX.Cleaner;

using DALTETEC.GARSALIX.Infrastructure;

using DALTETEC.GARSALIX.Infrastructure.Core;

using DALTETEC.GARSALIX.Infrastructure.Office;

using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.Infrastructure.Windows.Registry;

using DALTETEC.GARSALIX.Infrastructure.Configuration;
using DALTETEC.GARSALIX.Infrastructure.Localization;

using DALTETEC.GARSALIX.Infrastructure.Input;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Providers;
using DALTETEC.GARSALIX.Infrastructure.Composition.Resolvers;

using DALTETEC.GARSALIX.Infrastructure.Logging;

using DALTETEC.GARSALIX.Infrastructure.Themes;

using DALTETEC.GARSALIX.Outlook.Utilities;

namespace DALTETEC.GARSALIX.Outlook
{
    /// <summary>
    /// The main GARSALIX Addin class.
    /// </summary>
    /// <remarks>Uses a composition container for Dependency Injection and the ServiceLocator pattern to load services.</remarks>
    public sealed class Addin : ICompositeApplicationBootstrapper
    {
        /// <summary>
        /// Raised after each real change of CurrentState, once the state-specific work in
        /// OnCurrentStateChanged has run. It fires on whichever thread assigned the state: Loading
        /// comes from the constructing thread and Loaded from the dispatcher thread.
        /// </summary>
        public event EventHandler CurrentStateChanged;

        /// <summary>
        /// Initialize runs inside the constructor and ends by starting the background load. A
        /// handler attached to CurrentStateChanged after construction has therefore already missed
        /// the Initialized and Loading notifications, and may miss Loaded too if loading finishes
        /// first.
        /// </summary>
        public Addin(AddinConnectMode connectMode, Microsoft.Office.Interop.Outlook.Application outlookApplication, ICTPFactory outlookCustomTaskPaneFactory)
        {
            startTime = DateTime.Now;

            if (outlookApplication == null)
            {
                throw new ArgumentNullException("outlookApplication");
            }

            if (outlookCustomTaskPaneFactory == null)
            {
                throw new ArgumentNullException("outlookCustomTaskPaneFactory");
            }

            ConnectMode = connectMode;
            // Runs synchronously. When it returns, the load thread has already been started.
            Initialize(outlookApplication, outlookCustomTaskPaneFactory);
        }

        /// <summary>
        /// Gets or sets the addin connect mode.
        /// </summary>
        public AddinConnectMode ConnectMode { get; private set; }

        /// <summary>
        /// The SafeApplication wrapper built in Initialize and registered in the container as
        /// ISafeApplication. Shutdown disposes it and sets it to null.
        /// </summary>
        public ISafeApplication Application { get; private set; }


        /// <summary>
        /// Gets or sets the current state of the add-in.
        /// </summary>
        public AddinState CurrentState
        {
            get { return this.currentState; }
            // Assigning the current value again does nothing, so setting Initialized twice cannot
            // start a second load.
            set
            {
                if (this.currentState != value)
                {
                    this.currentState = value;
                    OnCurrentStateChanged();
                }
            }
        }

        /// <summary>
        /// Stays null if the ThemeManager could not be created from Outlook's version. Shutdown
        /// checks for null; the load path calls it inside a try block that logs the failure.
        /// </summary>
        public ThemeManager OfficeThemeManager { get; set; }

        /// <summary>
        /// Captured in Initialize on the constructing thread. The load thread marshals the work
        /// that builds view models back onto this dispatcher.
        /// </summary>
        public Dispatcher CurrentDispatcher { get; private set; }

        //Composition
        public ICompositionContainer Container { get; private set; }

        //Diagnostics
        public ILogger Logger { get; private set; }

        //Configuration
        public IConfigurationService ConfigurationService { get; private set; }

        //Localization
        public ILocalizationService LocalizationService { get; private set; }

        //Themes
        public IThemeService ThemeService { get; private set; }

        //Input
        public IKeyboardInputService KeyboardInputService { get; private set; }

        /// <summary>
        /// Shuts down the add-in.
        /// </summary>
        public void Shutdown(AddinDisconnectMode disconnectMode)
        {
            // The outer catch discards any exception, so a failing step silently skips every step
            // after it. Configuration is saved and the cleaner is run before the container is
            // cleared.
            try
            {
                // Kept in its own try block so that a failure while disposing the theme manager
                // does not stop the rest of the shutdown.
                try
                {
                    if (OfficeThemeManager != null)
                    {
                        OfficeThemeManager.Dispose();
                        OfficeThemeManager = null;
                    }
                }
                catch (System.Exception)
                {
                }

                CurrentState = AddinState.Unloading;

                // Null when loading never reached the configuration step, for example after a load
                // error or while the background thread is still running.
                if (ConfigurationService != null)
                {
                    ConfigurationService.Save();
                }

                // Drops the shared MapiUtility instance that Initialize gave the Outlook
                // application to.
                MapiUtility.Current = null;

                if (KeyboardInputService != null)
                {
                    KeyboardInputService.Shutdown();
                    KeyboardInputService = null;
                }

                // Starts the cleaner only if CleanOnExit is set. RunCleaner swallows its own
                // errors, including those caused by a null ConfigurationService.
                RunCleaner(true);

                IDisposable disposableApplication = Application as IDisposable;
                if (disposableApplication != null)
                {
                    disposableApplication.Dispose();
                }

                Application = null;

                // The ServiceLocator and logger providers read the properties each time they are
                // called. After Container is set to null, ServiceLocator.Current therefore yields
                // null.
                Container.UnregisterAllTypes();
                Container = null;

                // Only when the user closed Outlook are the captured dispatcher and any WPF
                // Application shut down.
                if (disconnectMode == AddinDisconnectMode.UserClosed)
                {
                    CurrentDispatcher.InvokeShutdown();

                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                }

                // Forces a blocking collection of all generations after the references above have
                // been dropped.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }
            catch (System.Exception)
            {
            }
        }

        #region Helpers

        #region Event Handlers
        /// <summary>
        /// Raised when the value for the <c>CurrentState</c> property changes.
        /// </summary>
        private void OnCurrentStateChanged()
        {
            // The finally block makes sure subscribers are notified even if LoadAsync throws. The
            // exception still reaches whoever set the state.
            try
            {
                switch (CurrentState)
                {
                    case AddinState.Initialized:
                        {
                            // LoadAsync sets Loading from inside this handler, which re-enters the
                            // setter. Subscribers therefore receive two events in a row, and in
                            // both CurrentState reads Loading: first the nested Loading notice,
                            // then the deferred notice for Initialized.
                            LoadAsync();
                            break;
                        }
                    case AddinState.Uninitialized:
                        {
                            break;
                        }
                    case AddinState.Loading:
                        {
                            break;
                        }
                    case AddinState.Loaded:
                        {
                            break;
                        }
                    case AddinState.Unloading:
                        {
                            break;
                        }
                    case AddinState.Unloaded:
                        {
                            break;
                        }
                    case AddinState.Crashed:
                        {
                            break;
                        }
                }
            }
            finally
            {
                NotifyCurrentStateChanged();
            }
        }

        /// <summary>
        /// Copying the delegate to a local means an unsubscribe on another thread, between the null
        /// check and the call, cannot cause a null reference.
        /// </summary>
        private void NotifyCurrentStateChanged()
        {
            var currentStateChanged = CurrentStateChanged;

            if (currentStateChanged != null)
            {
                currentStateChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Initialize
        /// <summary>
        /// The order matters. The container must exist before the logger, application and theme
        /// manager are registered in it, and the state is set last because that assignment starts
        /// the load.
        /// </summary>
        private void Initialize(Microsoft.Office.Interop.Outlook.Application outlookApplication, ICTPFactory outlookCustomTaskPaneFactory)
        {
            #region Addin Ready State       
            try
            {
                // The instances are thrown away. Creating them loads the Shell and Interactivity
                // assemblies now, and any failure is ignored.
                new WindowChrome();
                new System.Windows.Interactivity.EventTrigger();
            }
            catch
            {
            }
            #endregion

            #region Addin Initialized State
            // Gives the shared MAPI helper the Outlook application object.
            MapiUtility.Current.SetApplication(outlookApplication);

            CurrentDispatcher = DispatcherHelper.CurrentDispatcher;

            try
            {
                System.Windows.Forms.Application.EnableVisualStyles();
            }
            catch
            {
            }

            #region Create Container
            Container = new CompositionContainer();
            // The delegate reads the Container property on every call instead of capturing the
            // instance, so it always returns whatever Container currently holds.
            ServiceLocator.SetLocatorProvider(delegate { return Container; });
            // The container registers itself so that components can receive IServiceLocator
            // through injection.
            Container.RegisterInstance(typeof(IServiceLocator), Container);
            #endregion

            #region Diagnostics

            Logger = new LoggerService();

            // Same pattern for the static logger: each call reads the Logger property.
            DALTETEC.GARSALIX.Infrastructure.Logging.Logger.SetLoggerProvider(delegate { return Logger; });

            Container.RegisterInstance(typeof(ILogger), Logger);

            #endregion

            #region Create Application
            Application = new SafeApplication(this, outlookApplication, outlookCustomTaskPaneFactory);
            Container.RegisterInstance(typeof(ISafeApplication), Application);
            #endregion

            #region Create OfficeThemeManager 
            try
            {
                // Outlook's dotted version string is parsed by System.Version. If parsing or
                // construction throws, the manager stays null and is not registered.
                OfficeThemeManager = new ThemeManager(new Version(outlookApplication.Version));
                Container.RegisterInstance(typeof(ThemeManager), OfficeThemeManager);
            }
            catch
            {
            }
            #endregion

            // This assignment triggers LoadAsync through OnCurrentStateChanged.
            CurrentState = AddinState.Initialized;
            #endregion
        }
        #endregion

        #region LoadAsync
        private void LoadAsync()
        {
            // Loading is set on the calling thread before the worker starts, so it is always
            // raised ahead of Loaded.
            CurrentState = AddinState.Loading;

            var thread = new Thread(LoadAsyncExecute);
            // The worker runs in a single-threaded apartment. Because it is a background thread,
            // it does not keep the process alive at exit.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;

            thread.Start();
        }

        private void LoadAsyncExecute()
        {
            try
            {
                // Composition scans the folder that holds the add-in assembly.
                string directoryName = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                #region Composition
                #region Directory provider
                var resolver = new ComposableDirectoryProvider(directoryName);
                #endregion

                #region Skip System, Microsoft and AddinShim files
                // The loop runs from the end so that RemoveAt does not shift entries that have not
                // been visited yet. With three files, removing index 1 leaves index 0 in place for
                // the next pass.
                for (int i = resolver.Files.Count - 1; i > -1; i--)
                {
                    var file = resolver.Files[i];

                    // This is a case-insensitive prefix test on the full path. With folder
                    // C:\Addin, both C:\Addin\System.Xml.dll and C:\Addin\SystemTools.dll are
                    // removed, because the prefix has no trailing dot.
                    if (file.StartsWith(string.Format("{0}\\System", directoryName), StringComparison.OrdinalIgnoreCase))
                    {
                        resolver.Files.RemoveAt(i);
                        continue;
                    }

                    if (file.StartsWith(string.Format("{0}\\Microsoft", directoryName), StringComparison.OrdinalIgnoreCase))
                    {
                        resolver.Files.RemoveAt(i);
                        continue;
                    }

                    // Any file whose name starts with this text is dropped, not only an exact
                    // assembly name.
                    if (file.StartsWith(string.Format("{0}\\DALTETEC.GARSALIX.Addin", directoryName), StringComparison.OrdinalIgnoreCase))
                    {
                        resolver.Files.RemoveAt(i);
                        continue;
                    }
                }
                #endregion

                #region Hand the providers to the container
                // Providers are built from the files left after filtering. Every service resolved
                // below comes from them.
                var compositionProviders = resolver.GetComposableAssemblyProviders();

                Container.SetCompositionProviders(compositionProviders);
                #endregion
                #endregion


                #region Configuration                              
                // Configuration is resolved and run first, because the theme step and RunCleaner
                // read configuration providers later. The three services run one after another on
                // this background thread.
                ConfigurationService = Container.GetInstance<IConfigurationService>();
                ConfigurationService.Run();
                #endregion

                #region Localization              
                LocalizationService = Container.GetInstance<ILocalizationService>();
                LocalizationService.Run();
                #endregion

                #region ThemeService              
                ThemeService = Container.GetInstance<IThemeService>();
                ThemeService.Run();
                #endregion

                // We need to execute on the Dispatcher because create ViewModel instances,
                // and those ViewModel instances require an instance of Dispatcher
                if (CurrentDispatcher.CheckAccess())
                {
                    LoadAsyncOnExecuted();
                }
                else
                {
                    // Invoke is synchronous, so the load thread waits here until the dispatcher
                    // has finished LoadAsyncOnExecuted.
                    CurrentDispatcher.Invoke(new System.Action(delegate
                    {
                        LoadAsyncOnExecuted();
                    }));
                }
            }
            catch (System.Exception error)
            {
                #region OnError
                // We need to execute on the Dispatcher because create ViewModel instances,
                // and those ViewModel instances require an instance of Dispatcher
                if (CurrentDispatcher.CheckAccess())
                {
                    // On this path the state is left at Loading, and the error is shown on the
                    // dispatcher thread.
                    LoadAsyncOnError(error);
                }
                else
                {
                    CurrentDispatcher.Invoke(new System.Action(delegate
                        {
                            LoadAsyncOnError(error);
                        }));
                }
                #endregion
            }
        }

        private void LoadAsyncOnExecuted()
        {
            try
            {
                LoadAsyncDelayedOnExecuted();
            }
            catch (System.Exception error)
            {
                LoadAsyncOnError(error);
            }
        }

        /// <summary>
        /// Re-checks dispatcher access and, when called from another thread, invokes itself on the
        /// dispatcher, so the body always runs on the dispatcher thread.
        /// </summary>
        private void LoadAsyncDelayedOnExecuted()
        {
            try
            {
                if (CurrentDispatcher.CheckAccess())
                {
                    //KeyboardInput
                    KeyboardInputService = ServiceLocator.Current.GetInstance<IKeyboardInputService>();
                    KeyboardInputService.Run();

                    #region Office theme
                    try
                    {
                        var configurationProvider = ConfigurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Infrastructure.ConfigurationProvider>();

                        // When TaskPaneUseOfficeTheme is false the theme manager is suspended;
                        // when it is true it is resumed. A null manager throws here, and the error
                        // is logged while loading continues.
                        if (!configurationProvider.TaskPaneUseOfficeTheme)
                        {
                            OfficeThemeManager.Suspend();
                        }
                        else
                        {
                            OfficeThemeManager.Resume();
                        }
                    }
                    catch (System.Exception error)
                    {
                        Logger.Log(error.ToString(), DALTETEC.GARSALIX.Infrastructure.Logging.Category.Exception, Priority.High);
                    }

                    #endregion

                    // Loaded is raised before the cleaner starts.
                    CurrentState = AddinState.Loaded;

                    // Passing false means the cleaner is started only if CleanAtStartup is set.
                    RunCleaner(false);
                }
                else
                {
                    CurrentDispatcher.Invoke(new System.Action(delegate
                    {
                        LoadAsyncDelayedOnExecuted();
                    }));
                }
            }
            catch (System.Exception error)
            {
                LoadAsyncOnError(error);
            }
        }

        /// <summary>
        /// The only error reporting is a message box showing the full exception text.
        /// </summary>
        private void LoadAsyncOnError(System.Exception error)
        {
            System.Windows.MessageBox.Show(error.ToString());
        }
        #endregion

        /// <summary>
        /// Starts the cleaner when closing is false and CleanAtStartup is set, or when closing is
        /// true and CleanOnExit is set. The executable is expected next to the add-in assembly and
        /// is started without waiting for it. A missing file or any other error is ignored.
        /// </summary>
        private void RunCleaner(bool closing)
        {
            try
            {
                var provider = ConfigurationService.GetConfigurationProvider<DALTETEC.GARSALIX.Cleaner.ConfigurationProvider>();

                if ((provider.CleanAtStartup && !closing) || (provider.CleanOnExit && closing == true))
                {
                    string cleanerPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DALTETEC.GARSALIX.Cleaner.exe");
                    System.Diagnostics.Process.Start(cleanerPath);
                }
            }
            catch
            {
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Starts at the enum's default value, so the first assignment of a different state raises
        /// a change.
        /// </summary>
        private AddinState currentState;

        private DateTime startTime;
        #endregion
    }
}
