// Stand-in for the Outlook host: Office's custom task-pane factory and its panes, held in memory.
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OutlookHost
{
    /// <summary>
    /// Creates task panes; the content control of each pane is built by a given factory from the ActiveX ProgId
    /// (by default none, as no ActiveX host exists here).
    /// </summary>
    public class OfficeTaskPaneFactory : ICTPFactory
    {
        private readonly Func<string, object> createContentControl;

        public OfficeTaskPaneFactory(Func<string, object> createContentControl = null)
        {
            this.createContentControl = createContentControl;
            Panes = new List<OfficeTaskPane>();
        }

        public List<OfficeTaskPane> Panes { get; private set; }

        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            var contentControl = createContentControl != null ? createContentControl(CTPAxID) : null;
            var pane = new OfficeTaskPane(CTPAxID, CTPTitle, CTPParentWindow, contentControl);
            Panes.Add(pane);
            return pane;
        }
    }

    /// <summary>
    /// A task pane: dock position, width and visibility, raising its state-change events as Office does.
    /// </summary>
    public class OfficeTaskPane : CustomTaskPane
    {
        private bool visible;
        private MsoCTPDockPosition dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;

        public OfficeTaskPane(string axControlId, string title, object parentWindow, object contentControl)
        {
            AxControlId = axControlId;
            Title = title;
            ParentWindow = parentWindow;
            ContentControl = contentControl;
            Width = 200;
        }

        public string AxControlId { get; private set; }

        public string Title { get; private set; }

        public object ParentWindow { get; private set; }

        public event _CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange;

        public event _CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange;

        public object ContentControl { get; private set; }

        public int Width { get; set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    var handler = VisibleStateChange;
                    if (handler != null)
                    {
                        handler(this);
                    }
                }
            }
        }

        public MsoCTPDockPosition DockPosition
        {
            get { return dockPosition; }
            set
            {
                if (dockPosition != value)
                {
                    dockPosition = value;
                    var handler = DockPositionStateChange;
                    if (handler != null)
                    {
                        handler(this);
                    }
                }
            }
        }

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
    }
}
