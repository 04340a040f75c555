// Stand-in for the Outlook host: the Outlook Application object, with its session and explorers held in memory.
using System;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// An Outlook application kept in memory: a version, one session (folders and items) and the open explorers.
    /// </summary>
    public class OutlookApplication : Application
    {
        public OutlookApplication(string version = "16.0.0.0")
        {
            Version = version;
            Namespace = new OutlookNameSpace();
            OpenExplorers = new OutlookExplorers();
        }

        public OutlookNameSpace Namespace { get; private set; }

        public OutlookExplorers OpenExplorers { get; private set; }

        public Explorers Explorers { get { return OpenExplorers; } }

        public NameSpace Session { get { return Namespace; } }

        public string Version { get; set; }

        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem:
                    return new OutlookMailItem();
                default:
                    throw new ArgumentOutOfRangeException("ItemType");
            }
        }
    }
}
