/*
 * Base class for the dispose pattern. Dispose() calls Dispose(true) and the finalizer calls
 * Dispose(false). Subclasses override DisposeManagedResources and DisposeUnmanagedResources. The
 * Disposing event fires only on explicit disposal, and before managed resources are released.
 * Setting IsDisposed in a finally block means a repeat call does nothing, even after a hook has
 * thrown.
 */
using System;

namespace DALTETEC.GARSALIX.Infrastructure.Core
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DisposableObject : IDisposable
    {
        private EventHandler disposingEventHandler;

        ~DisposableObject()
        {
            Dispose(false);
        }

        public event EventHandler Disposing
        {
            add
            {
                // Subscribing after disposal throws ObjectDisposedException, because the event can
                // never fire again.
                ThrowIfDisposed();
                disposingEventHandler += value;
            }
            remove
            {
                disposingEventHandler -= value;
            }
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                try
                {
                    if (disposing)
                    {
                        RaiseDisposedEvent();

                        DisposeManagedResources();
                    }

                    DisposeUnmanagedResources();
                }
                finally
                {
                    IsDisposed = true;
                }
            }
        }

        protected void RaiseDisposedEvent()
        {
            // Copying the delegate into a local lets the code invoke it safely. Clearing the field
            // afterwards means handlers run at most once, and the object drops its references to
            // their targets.
            EventHandler localHandler = disposingEventHandler;

            if (localHandler != null)
            {
                localHandler(this, EventArgs.Empty);
                disposingEventHandler = null;
            }
        }

        protected void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                string name = this.GetType().Name;
                throw new ObjectDisposedException(name);
            }
        }


        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void DisposeUnmanagedResources()
        {
        }

    }
}
