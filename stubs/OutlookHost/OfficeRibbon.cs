// Stand-in for the Outlook host: Office's ribbon UI and ribbon controls, held in memory.
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OutlookHost
{
    /// <summary>
    /// The ribbon Office hands to the add-in's OnLoad callback; it records which controls were invalidated.
    /// </summary>
    public class OfficeRibbon : IRibbonUI
    {
        public OfficeRibbon()
        {
            InvalidatedControls = new List<string>();
        }

        public List<string> InvalidatedControls { get; private set; }

        public void InvalidateControl(string ControlID)
        {
            InvalidatedControls.Add(ControlID);
        }
    }

    /// <summary>
    /// A ribbon control as Office passes it to callbacks: its id and its window (an explorer).
    /// </summary>
    public class OfficeRibbonControl : IRibbonControl
    {
        public OfficeRibbonControl(string id, object context)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; private set; }

        public object Context { get; private set; }
    }
}
