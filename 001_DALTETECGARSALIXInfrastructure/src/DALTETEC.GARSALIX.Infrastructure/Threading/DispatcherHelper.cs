/*
 * Keeps a settable UI dispatcher and runs actions on it synchronously, packing typed arguments
 * into closures.
 */
using System;
using System.Windows.Threading;

namespace DALTETEC.GARSALIX.Infrastructure.Threading
{
    /// <summary>
    /// Holds the user-interface dispatcher.
    /// </summary>
    public static class DispatcherHelper
    {
        public static Dispatcher CurrentDispatcher { get; set; }

        public static void Invoke<T>(Action<T> action, T arg)
        {
            Invoke(() => action(arg));
        }

        public static void Invoke<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            Invoke(() => action(arg1, arg2));
        }

        private static void Invoke(Action action)
        {
            var dispatcher = CurrentDispatcher;
            // With no dispatcher set, or when already on its thread, the action runs inline.
            // Otherwise Invoke blocks the caller until the dispatcher thread has run it.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(DispatcherPriority.Normal, action);
            }
        }
    }
}
