/*
 * Checks that DisposableObject disposes only once, and that AsyncAction runs its delegate on a
 * background thread and ignores Execute calls while a run is in progress.
 */
using System;
using System.Threading;

using DALTETEC.GARSALIX.Infrastructure.Core;
using DALTETEC.GARSALIX.Infrastructure.Core.Threading;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Infrastructure
{
    public class CoreTests
    {
        private sealed class Resource : DisposableObject
        {
            public int ManagedReleases;
            public int UnmanagedReleases;

            /// <summary>
            /// The counters show how often each release step ran.
            /// </summary>
            protected override void DisposeManagedResources() { ManagedReleases++; }

            protected override void DisposeUnmanagedResources() { UnmanagedReleases++; }
        }

        [Fact]
        public void DisposableObject_releases_once_and_raises_Disposing()
        {
            var resource = new Resource();
            int raised = 0;
            resource.Disposing += (s, e) => raised++;

            resource.Dispose();
            // The second Dispose does nothing, so every count stays at one.
            resource.Dispose();

            Assert.True(resource.IsDisposed);
            Assert.Equal(1, resource.ManagedReleases);
            Assert.Equal(1, resource.UnmanagedReleases);
            Assert.Equal(1, raised);
            // After disposal, even subscribing to Disposing throws.
            Assert.Throws<ObjectDisposedException>(() => resource.Disposing += (s, e) => { });
        }

        [Fact]
        public void AsyncAction_runs_in_background_one_at_a_time()
        {
            var release = new ManualResetEventSlim();
            var finished = new CountdownEvent(1);
            int runs = 0;
            bool background = false;
            object received = null;
            var action = new AsyncAction(arg =>
            {
                Interlocked.Increment(ref runs);
                background = Thread.CurrentThread.IsBackground;
                received = arg;
                // Blocks the first run so the second Execute arrives while it is still busy; the
                // timeout keeps the test from hanging if release is never set.
                release.Wait(TimeSpan.FromSeconds(10));
                finished.Signal();
            }, "payload");

            action.Execute();
            // Waits until the first run has started, so the second call overlaps it.
            SpinWait.SpinUntil(() => runs == 1, TimeSpan.FromSeconds(10));
            action.Execute();
            release.Set();

            Assert.True(finished.Wait(TimeSpan.FromSeconds(10)));
            // Gives a queued second run time to start before runs is checked; runs stays at one,
            // so the overlapping call was dropped.
            Thread.Sleep(100);
            Assert.Equal(1, runs);
            Assert.True(background);
            Assert.Equal("payload", received);
        }
    }
}
