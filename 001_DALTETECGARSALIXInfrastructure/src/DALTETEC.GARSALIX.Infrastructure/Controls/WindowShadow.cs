/*
 * Manages four side windows that draw a shadow around a target window, and keeps their colours,
 * active state, visibility and bounds in step with it. Each change invalidates the sides inside a
 * ChangeScope. A count of open scopes holds back the work, and when the count returns to zero
 * every side's Update runs once. Invalidate pulls colours from the target and then recomputes
 * visibility and bounds. Showing the shadow can wait for a 200 ms timer when the system minimize
 * animation is on. The side list stays empty until EnsureHandle calls Initialize, so the other
 * members affect nothing before then.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using DALTETEC.GARSALIX.Infrastructure.Core;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinDef;
using DALTETEC.GARSALIX.Infrastructure.Windows.Interop.WinUser;

namespace DALTETEC.GARSALIX.Infrastructure.Controls
{
    public class WindowShadow : DisposableObject
    {
        /// <summary>
        /// Holds the left, top, right and bottom sides in that order; UpdateZOrder relies on this
        /// order, and disposal walks the list backwards.
        /// </summary>
        private readonly List<WindowShadowWindow> sides;
        /// <summary>
        /// Number of open ChangeScopes; side updates are committed only when this drops back to
        /// zero.
        /// </summary>
        private int deferredChangesCount;

        private Color activeColor;
        private Color inactiveColor;
        private bool isActive;
        private bool isVisible;

        private DispatcherTimer delayedVisibilityTimer;

        public WindowShadow(Window targetWindow)
        {
            if (targetWindow == null)
            {
                throw new ArgumentNullException("targetWindow");
            }

            TargetWindow = targetWindow;
            sides = new List<WindowShadowWindow>(4);
        }

        public Window TargetWindow { get; private set; }

        public Color ActiveColor
        {
            get { return activeColor; }
            set
            {
                if (activeColor != value)
                {
                    activeColor = value;
                    OnActiveColorPropertyChanged();
                }
            }
        }

        public Color InactiveColor
        {
            get { return inactiveColor; }
            set
            {
                if (inactiveColor != value)
                {
                    inactiveColor = value;
                    OnInactiveColorPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Changed only through Activate and Deactivate; a change makes every side re-render.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            private set
            {
                if (isActive != value)
                {
                    isActive = value;
                    OnIsActivePropertyChanged();
                }
            }
        }

        public bool IsDeferringChanges
        {
            get { return deferredChangesCount > 0; }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            private set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    OnIsVisiblePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nested scopes: opening two takes the count 0→1→2, and closing them takes it 2→1→0. Only
        /// the final step to zero reaches OnDeferredChangesCountPropertyChanged with
        /// IsDeferringChanges false, so CommitChanges runs once.
        /// </summary>
        private int DeferredChangesCount
        {
            get { return deferredChangesCount; }
            set
            {
                if (deferredChangesCount != value)
                {
                    deferredChangesCount = value;
                    OnDeferredChangesCountPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Creates the four sides, then creates their native handles inside one scope, so their
        /// pending updates commit together at the end.
        /// </summary>
        public void EnsureHandle()
        {
            Initialize();

            using (DeferChanges())
            {
                foreach (var shadowWindow in sides)
                {
                    shadowWindow.EnsureHandle();
                }
            }
        }

        public void Activate()
        {
            IsActive = true;
        }

        public void Deactivate()
        {
            IsActive = false;
        }

        public void Invalidate()
        {
            Invalidate(false);
        }

        /// <summary>
        /// forceUpdate true passes canDelay false, which makes a newly allowed shadow appear at
        /// once instead of waiting for the timer.
        /// </summary>
        public void Invalidate(bool forceUpdate)
        {
            ActiveColor = TargetWindow.ActiveShadowColor;
            InactiveColor = TargetWindow.ShadowColor;

            UpdatePositions(!forceUpdate);
        }

        /// <summary>
        /// Chains the sides directly behind one another in z-order, starting from the target:
        /// target, left, top, right, bottom. SetWindowPos is called only for a side whose previous
        /// window is not already the expected one, and it changes z-order alone, leaving size,
        /// position and activation untouched.
        /// </summary>
        public void UpdateZOrder()
        {
            var previousHandle = TargetWindow.InteropHelper.Handle;

            foreach (var shadowWindow in sides)
            {
                var currentHandle = shadowWindow.Handle;
                if (User32.GetWindow(currentHandle, DwFlag.GW_HWNDPREV) != previousHandle)
                {
                    User32.Standard.SetWindowPos(currentHandle, previousHandle, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOACTIVATE);
                }
                previousHandle = currentHandle;
            }
        }

        /// <summary>
        /// Runs when the last open scope closes, applying whatever each side has invalidated.
        /// </summary>
        protected void CommitChanges()
        {
            foreach (var shadowWindow in sides)
            {
                shadowWindow.Update();
            }
        }

        protected ChangeScope DeferChanges()
        {
            return new ChangeScope(this);
        }

        protected void Initialize()
        {
            sides.Add(new WindowShadowWindow(this, WindowShadowSide.Left));
            sides.Add(new WindowShadowWindow(this, WindowShadowSide.Top));
            sides.Add(new WindowShadowWindow(this, WindowShadowSide.Right));
            sides.Add(new WindowShadowWindow(this, WindowShadowSide.Bottom));
        }

        /// <summary>
        /// Stops any pending delayed show, then disposes each side from last to first, removing it
        /// from the list inside its using block.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();

            StopTimer();

            for (var i = sides.Count - 1; i >= 0; i--)
            {
                using (sides[i])
                {
                    sides.RemoveAt(i);
                }
            }
        }

        private void OnActiveColorPropertyChanged()
        {
            using (DeferChanges())
            {
                foreach (var shadowWindow in sides)
                {
                    shadowWindow.InvalidateActiveColor();
                }
            }
        }

        private void OnInactiveColorPropertyChanged()
        {
            using (DeferChanges())
            {
                foreach (var shadowWindow in sides)
                {
                    shadowWindow.InvalidateInactiveColor();
                }
            }
        }

        private void OnIsActivePropertyChanged()
        {
            using (DeferChanges())
            {
                foreach (var shadowWindow in sides)
                {
                    shadowWindow.InvalidateRender();
                }
            }
        }

        private void OnIsVisiblePropertyChanged()
        {
            using (DeferChanges())
            {
                foreach (var shadowWindow in sides)
                {
                    shadowWindow.InvalidateVisibility();
                }
            }
        }

        private void OnDeferredChangesCountPropertyChanged()
        {
            if (!IsDeferringChanges)
            {
                CommitChanges();
            }
        }

        /// <summary>
        /// Example: the shadow is hidden, the target can now drop a shadow, the minimize animation
        /// is on, and canDelay is true. The 200 ms timer is started or restarted and the method
        /// returns without showing anything. The tick then calls UpdatePositions(false), which
        /// shows the shadow. Hiding always happens at once and cancels any pending timer.
        /// </summary>
        private void UpdateVisibility(bool canDelay)
        {
            var canDropShadow = TargetWindow.CanDropShadow;
            if (canDropShadow != IsVisible)
            {
                var useDelay = SystemParameters.MinimizeAnimation;

                if (useDelay && canDropShadow)
                {
                    if (canDelay)
                    {
                        if (delayedVisibilityTimer != null)
                        {
                            // Stopping and starting again restarts the full interval, so repeated
                            // calls keep pushing the show back.
                            delayedVisibilityTimer.Stop();
                        }
                        else
                        {
                            delayedVisibilityTimer = new DispatcherTimer();
                            delayedVisibilityTimer.Interval = TimeSpan.FromMilliseconds(200);
                            delayedVisibilityTimer.Tick += OnDelayedVisibilityTimerTick;
                        }

                        delayedVisibilityTimer.Start();

                        return;
                    }
                }

                StopTimer();

                IsVisible = canDropShadow;
            }
        }

        private void UpdatePositions(bool canDelay)
        {
            // Visibility and bounds change inside one scope, so the sides commit them in a single
            // pass.
            using (DeferChanges())
            {
                UpdateVisibility(canDelay);

                var windowRect = TargetWindow.CurrentWindowRect;

                foreach (var shadowWindow in sides)
                {
                    shadowWindow.InvalidateBounds(windowRect);
                }
            }
        }

        /// <summary>
        /// Unsubscribing and clearing the field means the next delayed show builds a new timer.
        /// </summary>
        private void StopTimer()
        {
            if (delayedVisibilityTimer != null)
            {
                delayedVisibilityTimer.Stop();
                delayedVisibilityTimer.Tick -= OnDelayedVisibilityTimerTick;
                delayedVisibilityTimer = null;
            }
        }

        private void OnDelayedVisibilityTimerTick(object sender, EventArgs e)
        {
            // Stop first, so this tick does not repeat, then recompute with no delay so the shadow
            // becomes visible.
            StopTimer();

            UpdatePositions(false);
        }

        /// <summary>
        /// Increments the owner's deferred count when created and decrements it when disposed.
        /// Clearing Shadow keeps a repeat dispose from decrementing a second time, which would
        /// otherwise commit changes early.
        /// </summary>
        protected class ChangeScope : DisposableObject
        {
            public ChangeScope(WindowShadow shadow)
            {
                if (shadow == null)
                {
                    throw new ArgumentNullException("shadow");
                }

                Shadow = shadow;
                Shadow.DeferredChangesCount++;
            }

            private WindowShadow Shadow { get; set; }

            protected override void DisposeManagedResources()
            {
                if (Shadow != null)
                {
                    Shadow.DeferredChangesCount--;
                    Shadow = null;
                }
            }
        }
    }
}
