// Stand-in for the Outlook host: a mail folder with its subfolders and items in memory.
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>
    /// A folder: name, path (\\Store\Folder\Sub), entry id, subfolders and items.
    /// </summary>
    public class OutlookFolder : Folder
    {
        public OutlookFolder(string name, OutlookFolder parent)
        {
            Name = name;
            Parent = parent;
            EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            SubFolders = new OutlookFolders(this);
            Contents = new OutlookItems();
        }

        public OutlookFolder Parent { get; private set; }

        public OutlookFolders SubFolders { get; private set; }

        public OutlookItems Contents { get; private set; }

        public string EntryID { get; private set; }

        public Folders Folders { get { return SubFolders; } }

        public Items Items { get { return Contents; } }

        public string Name { get; set; }

        public string FolderPath
        {
            get { return Parent == null ? @"\\" + Name : Parent.FolderPath + @"\" + Name; }
        }

        /// <summary>
        /// Adds a subfolder.
        /// </summary>
        public OutlookFolder AddFolder(string name)
        {
            return SubFolders.Add(name);
        }

        /// <summary>
        /// Puts an item into this folder (taking it out of the folder it was in).
        /// </summary>
        public T AddItem<T>(T item) where T : OutlookItemBase
        {
            if (item.Folder != null)
            {
                item.Folder.Contents.List.Remove(item);
            }

            item.Folder = this;
            Contents.List.Add(item);
            return item;
        }
    }

    /// <summary>
    /// The subfolders of a folder (or the stores of a session), by 1-based index or by name.
    /// </summary>
    public class OutlookFolders : Folders
    {
        private readonly OutlookFolder owner;

        public OutlookFolders(OutlookFolder owner)
        {
            this.owner = owner;
            Items = new List<OutlookFolder>();
        }

        public List<OutlookFolder> Items { get; private set; }

        public int Count { get { return Items.Count; } }

        public MAPIFolder this[object Index]
        {
            get
            {
                if (Index is int)
                {
                    return Items[(int)Index - 1];
                }

                string name = Convert.ToString(Index);
                foreach (var folder in Items)
                {
                    if (string.Equals(folder.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return folder;
                    }
                }

                throw new COMExceptionStandIn("The folder " + name + " does not exist.");
            }
        }

        public OutlookFolder Add(string name)
        {
            var folder = new OutlookFolder(name, owner);
            Items.Add(folder);
            return folder;
        }
    }

    /// <summary>
    /// The items of a folder, by 1-based index.
    /// </summary>
    public class OutlookItems : Items
    {
        public OutlookItems()
        {
            List = new List<object>();
        }

        public List<object> List { get; private set; }

        public int Count { get { return List.Count; } }

        public object this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }

        public IEnumerator<object> GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }
}
