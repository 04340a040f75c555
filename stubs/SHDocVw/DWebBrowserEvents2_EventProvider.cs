// Stand-in for the event provider of SHDocVw.DWebBrowserEvents2 that the type library importer generates, not served here.
// It connects one sink to the control's DWebBrowserEvents2 connection point and forwards the calls to the .NET handlers.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SHDocVw
{
    /// <summary>
    /// The generated provider advises a new sink helper for each handler added and unadvises that
    /// helper on remove. Here a single shared sink carries every handler: the first add advises it,
    /// and it is unadvised once both delegate fields are null. Only BeforeNavigate2 and NewWindow3
    /// are wired, while the generated provider exposes every event of the interface.
    /// </summary>
    internal sealed class DWebBrowserEvents2_EventProvider : DWebBrowserEvents2_Event, IDisposable
    {
        private readonly IConnectionPointContainer connectionPointContainer;
        private IConnectionPoint connectionPoint;
        private DWebBrowserEvents2_SinkHelper sink;
        private int cookie;

        /// <summary>Called by the runtime with the COM object whose events are hooked.</summary>
        public DWebBrowserEvents2_EventProvider(object source)
        {
            this.connectionPointContainer = (IConnectionPointContainer)source;
        }

        public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2
        {
            add
            {
                lock (this)
                {
                    this.EnsureSink();
                    this.sink.BeforeNavigate2Handler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    if (this.sink != null)
                    {
                        this.sink.BeforeNavigate2Handler -= value;
                        this.ReleaseSinkWhenUnused();
                    }
                }
            }
        }

        public event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3
        {
            add
            {
                lock (this)
                {
                    this.EnsureSink();
                    this.sink.NewWindow3Handler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    if (this.sink != null)
                    {
                        this.sink.NewWindow3Handler -= value;
                        this.ReleaseSinkWhenUnused();
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                this.ReleaseSink();
            }
        }

        private void EnsureSink()
        {
            if (this.sink != null)
            {
                return;
            }

            Guid eventsId = typeof(DWebBrowserEvents2).GUID;
            this.connectionPointContainer.FindConnectionPoint(ref eventsId, out this.connectionPoint);
            DWebBrowserEvents2_SinkHelper newSink = new DWebBrowserEvents2_SinkHelper();
            this.connectionPoint.Advise(newSink, out this.cookie);
            this.sink = newSink;
        }

        private void ReleaseSinkWhenUnused()
        {
            if (this.sink.BeforeNavigate2Handler == null && this.sink.NewWindow3Handler == null)
            {
                this.ReleaseSink();
            }
        }

        private void ReleaseSink()
        {
            if (this.sink != null && this.connectionPoint != null)
            {
                this.connectionPoint.Unadvise(this.cookie);
                Marshal.ReleaseComObject(this.connectionPoint);
            }

            this.connectionPoint = null;
            this.sink = null;
            this.cookie = 0;
        }
    }

    /// <summary>
    /// The sink advised to the control: its dispinterface calls go to the handlers of the provider.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DWebBrowserEvents2_SinkHelper : DWebBrowserEvents2
    {
        internal DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2Handler;

        internal DWebBrowserEvents2_NewWindow3EventHandler NewWindow3Handler;

        internal DWebBrowserEvents2_SinkHelper()
        {
        }

        public void BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            DWebBrowserEvents2_BeforeNavigate2EventHandler handler = this.BeforeNavigate2Handler;
            if (handler != null)
            {
                handler(pDisp, ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers, ref Cancel);
            }
        }

        public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            DWebBrowserEvents2_NewWindow3EventHandler handler = this.NewWindow3Handler;
            if (handler != null)
            {
                handler(ref ppDisp, ref Cancel, dwFlags, bstrUrlContext, bstrUrl);
            }
        }
    }
}
