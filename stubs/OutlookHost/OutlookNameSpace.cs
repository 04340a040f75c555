// Stand-in for the Outlook host: the MAPI session (NameSpace) with its stores, folders and items in memory.
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// The session: top-level folders (stores) and lookup of folders and items by entry id.
    /// </summary>
    public class OutlookNameSpace : NameSpace
    {
        private readonly OutlookFolders stores = new OutlookFolders(null);

        /// <summary>
        /// Gets or sets the folder <see cref="PickFolder" /> answers with (the user's choice in the folder dialog).
        /// </summary>
        public MAPIFolder PickedFolder { get; set; }

        public Folders Folders { get { return stores; } }

        /// <summary>
        /// Adds a top-level folder (a store) such as "Mailbox - user@example.com".
        /// </summary>
        public OutlookFolder AddStore(string name)
        {
            return stores.Add(name);
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore)
        {
            foreach (OutlookFolder folder in AllFolders())
            {
                if (folder.EntryID == EntryIDFolder)
                {
                    return folder;
                }
            }

            throw new COMExceptionStandIn("The folder " + EntryIDFolder + " does not exist.");
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            foreach (OutlookFolder folder in AllFolders())
            {
                foreach (object item in folder.Contents)
                {
                    var mailItem = item as _MailItem;
                    if (mailItem != null && mailItem.EntryID == EntryIDItem)
                    {
                        return item;
                    }
                }
            }

            throw new COMExceptionStandIn("The item " + EntryIDItem + " does not exist.");
        }

        public MAPIFolder PickFolder()
        {
            return PickedFolder;
        }

        public ContactCard CreateContactCard(AddressEntry AddressEntry)
        {
            throw new NotSupportedException("Contact cards are not shown by the in-memory Outlook.");
        }

        private IEnumerable<OutlookFolder> AllFolders()
        {
            var pending = new Stack<OutlookFolder>(stores.Items);
            while (pending.Count > 0)
            {
                var folder = pending.Pop();
                yield return folder;
                foreach (var child in folder.SubFolders.Items)
                {
                    pending.Push(child);
                }
            }
        }
    }

    /// <summary>
    /// The error Outlook raises (a COMException) for an unknown entry id.
    /// </summary>
    public class COMExceptionStandIn : System.Runtime.InteropServices.COMException
    {
        public COMExceptionStandIn(string message)
            : base(message)
        {
        }
    }
}
