// Stand-in for the Outlook host: the explorer windows, their selection and inspectors, held in memory.
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// The open explorers (1-based); <see cref="Open" /> opens one and raises NewExplorer.
    /// </summary>
    public class OutlookExplorers : Explorers
    {
        public OutlookExplorers()
        {
            List = new List<OutlookExplorer>();
        }

        public List<OutlookExplorer> List { get; private set; }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public int Count { get { return List.Count; } }

        public Explorer this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }

        /// <summary>
        /// Opens an explorer showing a folder.
        /// </summary>
        public OutlookExplorer Open(OutlookFolder currentFolder)
        {
            var explorer = new OutlookExplorer(currentFolder);
            List.Add(explorer);
            var handler = NewExplorer;
            if (handler != null)
            {
                handler(explorer);
            }

            return explorer;
        }
    }

    /// <summary>
    /// An explorer window: its folder, its selection and its Activate event. It has no native window, so no caption.
    /// </summary>
    public class OutlookExplorer : Explorer
    {
        public OutlookExplorer(OutlookFolder currentFolder)
        {
            CurrentFolder = currentFolder;
            Selected = new OutlookSelection();
        }

        public OutlookFolder CurrentFolder { get; set; }

        public OutlookSelection Selected { get; private set; }

        public event ExplorerEvents_10_ActivateEventHandler Activate;

        public string Caption { get { return null; } }

        /// <summary>
        /// Activates the window (raises Activate).
        /// </summary>
        public void RaiseActivate()
        {
            var handler = Activate;
            if (handler != null)
            {
                handler();
            }
        }
    }

    /// <summary>
    /// The items selected in an explorer, by 1-based index.
    /// </summary>
    public class OutlookSelection : Selection
    {
        public OutlookSelection()
        {
            List = new List<object>();
        }

        public List<object> List { get; private set; }

        public int Count { get { return List.Count; } }

        public object this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }
    }

    /// <summary>
    /// The window an item is shown in.
    /// </summary>
    public class OutlookInspector : Inspector
    {
        public OutlookInspector()
        {
            EditorType = OlEditorType.olEditorHTML;
        }

        public OlEditorType EditorType { get; set; }

        public bool IsDisplayed { get; private set; }

        public void Display(object Modal)
        {
            IsDisplayed = true;
        }
    }
}
