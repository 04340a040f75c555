/*
 * Runs a command's action on a new background thread and sends its outcome back to a dispatcher.
 * Execute records the dispatcher before the thread starts. The action can then call
 * OnProgressChanged or the OnCompleted overloads, and the cancel and error handlers are routed the
 * same way; all of them queue work with BeginInvoke and never wait for it. An
 * OperationCanceledException from the action goes to onCancel and any other exception goes to
 * onError; if the matching handler is null, the exception is dropped.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

using DALTETEC.GARSALIX.Infrastructure.Threading;

namespace DALTETEC.GARSALIX.Infrastructure.MVVM
{
    /// <summary>
    /// A command that runs its execute action on a background thread; progress, completion, cancellation and
    /// errors are handed back to the user-interface dispatcher.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;
        private readonly Action onCancel;
        private readonly Action<Exception> onError;
        private readonly ApartmentState apartmentState;
        /// <summary>
        /// Each Execute call overwrites this field, so all actions still running post to the
        /// dispatcher captured by the latest call.
        /// </summary>
        private Dispatcher dispatcher;

        public AsyncCommand(Action<object> execute, Predicate<object> canExecute, Action<Exception> onError = null, ApartmentState apartmentState = ApartmentState.MTA)
            : this(execute, canExecute, null, onError, apartmentState)
        {
        }

        public AsyncCommand(Action<object> execute, Predicate<object> canExecute, Action onCancel, Action<Exception> onError, ApartmentState apartmentState = ApartmentState.MTA)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.onCancel = onCancel;
            this.onError = onError;
            this.apartmentState = apartmentState;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        /// <summary> Runs the command without a parameter. </summary>
        public void Execute()
        {
            Execute(null);
        }

        /// <summary> Runs the execute action on a new background thread. </summary>
        public void Execute(object parameter)
        {
            // DispatcherHelper's dispatcher takes precedence; otherwise the calling thread's
            // dispatcher is used, which is the UI one when a bound control runs the command.
            dispatcher = DispatcherHelper.CurrentDispatcher ?? Dispatcher.CurrentDispatcher;

            var thread = new Thread(() => ExecuteInternal(parameter));
            thread.SetApartmentState(apartmentState);
            // A background thread does not keep the process alive, so an action still running at
            // exit is abandoned.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary> Runs an action on the user-interface dispatcher, without waiting for it. </summary>
        public void OnProgressChanged(Action action)
        {
            BeginInvoke(action);
        }

        public void OnCompleted(Action action)
        {
            BeginInvoke(action);
        }

        public void OnCompleted<T>(Action<T> action, T arg)
        {
            BeginInvoke(() => action(arg));
        }

        public void OnCompleted<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            BeginInvoke(() => action(arg1, arg2));
        }

        public void OnCompleted<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            BeginInvoke(() => action(arg1, arg2, arg3));
        }

        private void ExecuteInternal(object parameter)
        {
            try
            {
                execute(parameter);
            }
            catch (OperationCanceledException)
            {
                // The handler is queued to the dispatcher rather than called on the worker thread,
                // so it may touch UI objects.
                if (onCancel != null)
                {
                    BeginInvoke(onCancel);
                }
            }
            catch (Exception error)
            {
                if (onError != null)
                {
                    BeginInvoke(() => onError(error));
                }
            }
        }

        private void BeginInvoke(Action action)
        {
            // Same fallback order as Execute, for helpers called before any Execute, while
            // dispatcher is still null.
            var currentDispatcher = dispatcher ?? DispatcherHelper.CurrentDispatcher ?? Dispatcher.CurrentDispatcher;
            currentDispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
