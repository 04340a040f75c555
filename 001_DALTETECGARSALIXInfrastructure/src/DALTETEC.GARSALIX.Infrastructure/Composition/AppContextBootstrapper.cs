using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using DALTETEC.GARSALIX.Infrastructure.Controls;
using DALTETEC.GARSALIX.Infrastructure.Extensions;
using DALTETEC.GARSALIX.Infrastructure.Logging;
using DALTETEC.GARSALIX.Infrastructure.Native;

namespace DALTETEC.GARSALIX.Infrastructure.Composition
{
    /// <summary>
    /// A helper class that initializes the application context and sets the container.
    /// </summary>
    public class AppContextBootstrapper : IAppContextBootstrapper
    {
        /// <summary>
        /// The application context.
        /// </summary>
        private IAppContext context;

        /// <summary>
        /// The user-interface dispatcher.
        /// </summary>
        private Dispatcher dispatcher;

        /// <summary>
        /// A thread for running in backgroud while splash combines.
        /// </summary>
        private Thread startupThread;

        /// <summary>
        /// A value that indicates whether the application initialization has completed.
        /// </summary>
        internal bool isRunning;

        /// <summary>
        /// A vlue that indicates whether the application is still initializing.
        /// </summary>
        internal bool isBusy;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppContextBootstrapper"/> class.
        /// </summary>
        /// <param name="context">The application context.</param>
        public AppContextBootstrapper(IAppContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Runs the container.
        /// </summary>
        /// <param name="container">The container.</param>
        public void Run(object container)
        {
            // Initialization starts only once. Calls made while busy or after completion only
            // activate a view.
            if (!isRunning && !isBusy)
            {
                this.isBusy = true;

                // The dispatcher is taken from the thread of the first Run call. Completion and
                // error handling are marshalled back to that thread.
                if (dispatcher == null)
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                }

                startupThread = new Thread(new ThreadStart(RunAsync));
                // The worker is STA and a background thread, so it does not keep the process alive
                // on exit.
                startupThread.SetApartmentState(ApartmentState.STA);
                startupThread.IsBackground = true;
                startupThread.Start();
            }

            // Nothing is activated when container is null. The Splash shows while busy, including
            // right after the worker starts; the Shell shows once running.
            if (isBusy && container != null && context.Splash != null)
            {
                ActivateView(context.Splash);
            }

            if (isRunning && container != null && context.Shell != null)
            {
                ActivateView(context.Shell);
            }
        }

        /// <summary>
        /// Runs the application initialization in a background thread.
        /// </summary>
        internal void RunAsync()
        {
            IntPtr bstrServiceName, bstrServiceId, bstrId, result;
            try
            {
                bool cancelled = false;
                try
                {
                    // Convert all strings for native methods.
                    bstrServiceName = Marshal.StringToBSTR(context.ServiceName);
                    bstrServiceId = Marshal.StringToBSTR(context.ServiceId);
                    bstrId = Marshal.StringToBSTR(context.Id);

                    result = context.Provider.RegisterService(bstrServiceName, bstrServiceId, bstrId);
                    // StartAction runs only when RegisterService returns IntPtr.Zero. Any other
                    // result still goes on to completion and the Shell.
                    if (result == IntPtr.Zero && context.StartAction != null)
                    {
                        context.StartAction();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is treated as completion, not as an error; the Shell is still
                    // activated.
                    cancelled = true;
                }

                if (dispatcher.CheckAccess())
                {
                    RunAsyncOnCompleted(cancelled);
                }
                else
                {
                    // Invoke blocks the worker until the handler has run on the UI thread. An
                    // exception thrown there reaches the outer catch.
                    dispatcher.Invoke(new Action(() => RunAsyncOnCompleted(cancelled)));
                }
            }
            catch (Exception ex)
            {
                if (dispatcher.CheckAccess())
                {
                    RunAsyncOnError(ex);
                }
                else
                {
                    dispatcher.Invoke(new Action(() => RunAsyncOnError(ex)));
                }
            }
        }

        /// <summary>
        /// Called when the RunAsync() completed.
        /// </summary>
        internal void RunAsyncOnCompleted(bool cancelled)
        {
            this.isBusy = false;
            this.isRunning = true;

            if (context.Shell != null)
            {
                ActivateView(context.Shell);
            }
        }

        /// <summary>
        /// Called when the RunAsync() founds a error.
        /// </summary>
        /// <param name="error">An exception that has occurred.</param>
        internal void RunAsyncOnError(Exception error)
        {
            // After an error both flags are false, so a later Run starts initialization again.
            this.isBusy = false;
            this.isRunning = false;

            if (context.Error != null)
            {
                ActivateView(context.Error);
            }

            if (context.ErrorAction != null)
            {
                context.ErrorAction(error);
            }
        }

        /// <summary>
        /// Activates the view.
        /// </summary>
        /// <param name="viewContract">The view contract as key to resolve.</param>
        internal void ActivateView(object viewContract)
        {
            // Any exception here is ignored, and the remaining containers are skipped.
            try
            {
                foreach (object container in context.Provider.GetContainers())
                {
                    ActivateViewInContainer(container, viewContract);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Activates the view in container.
        /// </summary>
        /// <param name="container">The implementation of the CompositeContentContainer.</param>
        /// <param name="viewContract">The view contract as key to resolve.</param>
        internal void ActivateViewInContainer(object container, object viewContract)
        {
            // Only CompositeContentContainer instances receive the view; other containers are left
            // unchanged.
            if (container is CompositeContentContainer)
            {
                ((CompositeContentContainer)container).Content = viewContract;
            }
        }
    }
}
