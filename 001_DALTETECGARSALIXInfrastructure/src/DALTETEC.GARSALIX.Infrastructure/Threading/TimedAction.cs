using System;
using System.Windows.Threading;

namespace DALTETEC.GARSALIX.Infrastructure.Threading
{
    /// <summary>
    /// Runs an action on the user-interface dispatcher after a delay.
    /// </summary>
    public static class TimedAction
    {
        public static void ExecuteWithDelay(Action action, TimeSpan delay)
        {
            var timer = new DispatcherTimer(DispatcherPriority.Normal, DispatcherHelper.CurrentDispatcher ?? Dispatcher.CurrentDispatcher) { Interval = delay };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }

        /// <summary>Runs an action that takes an argument after a delay.</summary>
        public static void ExecuteWithDelay<T>(Action<T> action, T arg, TimeSpan delay)
        {
            ExecuteWithDelay(() => action(arg), delay);
        }
    }
}
