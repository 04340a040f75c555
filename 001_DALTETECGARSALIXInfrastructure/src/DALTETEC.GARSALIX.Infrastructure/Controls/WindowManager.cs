using System;
using System.Collections.Generic;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    /// <summary>
    /// Tracks the host application's top-level windows (the Outlook explorers) and shows the add-in's windows owned by the
    /// host window that was active last, so that they stay above it and minimize with it.
    /// </summary>
    public static class WindowManager
    {
        private static readonly object syncRoot = new object();
        private static readonly List<IntPtr> hostWindowHandles = new List<IntPtr>();

        /// <summary>
        /// The host window that was activated last (<see cref="IntPtr.Zero"/> when none is open).
        /// </summary>
        internal static IntPtr lastActiveHostWindowHandle;

        /// <summary>
        /// Registers a new host window; it becomes the last active one if there is none yet.
        /// </summary>
        public static void OnHostWindowCreated(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }

            lock (syncRoot)
            {
                if (!hostWindowHandles.Contains(handle))
                {
                    hostWindowHandles.Add(handle);
                }

                if (lastActiveHostWindowHandle == IntPtr.Zero)
                {
                    lastActiveHostWindowHandle = handle;
                }
            }
        }

        /// <summary>
        /// Marks a host window as the last active one.
        /// </summary>
        public static void OnHostWindowActivated(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }

            lock (syncRoot)
            {
                if (!hostWindowHandles.Contains(handle))
                {
                    hostWindowHandles.Add(handle);
                }

                lastActiveHostWindowHandle = handle;
            }
        }

        /// <summary>
        /// Forgets a destroyed host window; if it was the last active one, the most recently registered remaining host takes its place.
        /// </summary>
        public static void OnHostWindowDestroyed(IntPtr handle)
        {
            lock (syncRoot)
            {
                hostWindowHandles.Remove(handle);

                if (lastActiveHostWindowHandle == handle)
                {
                    lastActiveHostWindowHandle = hostWindowHandles.Count > 0
                        ? hostWindowHandles[hostWindowHandles.Count - 1]
                        : IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Shows a window, owned by the last active host window when <paramref name="pin"/> is set (and a host is known).
        /// </summary>
        /// <param name="window">The window to show.</param>
        /// <param name="pin">Whether to pin the window to (make it owned by) the last active host window.</param>
        /// <param name="activate">Whether to activate the window once shown.</param>
        public static void AttachToLastActiveHostAndShow(Window window, bool pin, bool activate)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            IntPtr hostHandle = lastActiveHostWindowHandle;
            if (pin && hostHandle != IntPtr.Zero)
            {
                window.IsPinned = true;
                window.OwnerHandle = hostHandle;
            }

            window.Show();

            if (activate)
            {
                window.Activate();
            }
        }
    }
}
