/*
 * Times a block of code: the stopwatch starts in the constructor and stops when the scope is
 * disposed, so wrapping work in a using statement measures it. The elapsed time stays readable
 * through Monitor after disposal, and Name is only stored.
 */
using System.Diagnostics;
using System;

namespace DALTETEC.GARSALIX.Infrastructure.Diagnostics
{
    public class PerformanceMonitoredScope : IDisposable
    {
        public PerformanceMonitoredScope(string name)
        {
            Name = name;
            Monitor = new Stopwatch();
            StartMonitor();
        }

        public string Name { get; private set; }
        public Stopwatch Monitor { get; private set; }

        #region IDisposable Members
        /// <summary>
        /// A second Dispose stops a stopwatch that is already stopped, which leaves its elapsed
        /// time unchanged.
        /// </summary>
        public void Dispose()
        {
            StopMonitor();
        }

        #endregion IDisposable Members


        #region Monitor Controls

        private void StartMonitor()
        {
            if (Monitor != null)
                Monitor.Start();
        }

        private void StopMonitor()
        {
            if (Monitor != null) {
                Monitor.Stop();
                OnMonitorStopped();
            }
        }

        private void OnMonitorStopped()
        {
            if (Monitor == null)
                return;
        }

        #endregion
    }
}
