/*
 * Wraps a SharePoint item collection as a list of DeleteItem objects, built once in the
 * constructor in the source collection's order. The list members delegate straight to an internal
 * List, so indexing, removal and enumeration behave like List<T>. GetNext lets callers walk the
 * items one after another.
 */
using System;
using System.Collections.Generic;
using DALTETEC.GARSALIX.SharePoint.Client;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Delete.Models
{
  public class DeleteItemCollection : IDeleteItemCollection
  {
    private List<IDeleteItem> items;

    public DeleteItemCollection(ISPItemCollection spItems)
    {
      this.items = new List<IDeleteItem>();
      this.CreateItems(spItems);
    }

    public IDeleteItem this[int index]
    {
      get { return this.items[index]; }
      set { this.items[index] = value; }
    }

    public int Count
    {
      get { return this.items.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    public int IndexOf(IDeleteItem item)
    {
      return this.items.IndexOf(item);
    }

    /// <summary>
    /// Returns the item after the given one, or null at the end. For three items, the last is at
    /// index 2, so nextIndex is 3; Count 3 is not greater than 3, and the result is null. An item
    /// not in the list gives IndexOf -1, so nextIndex is 0 and the first item is returned when the
    /// list is not empty.
    /// </summary>
    public IDeleteItem GetNext(IDeleteItem item)
    {
      int index = this.items.IndexOf(item);

      int nextIndex = index + 1;

      if (this.items.Count > nextIndex)
      {
        return this.items[nextIndex];
      }

      return null;
    }

    public void Add(IDeleteItem item)
    {
      this.items.Add(item);
    }

    public void Clear()
    {
      this.items.Clear();
    }

    public bool Contains(IDeleteItem item)
    {
      return this.items.Contains(item);
    }

    public void CopyTo(IDeleteItem[] array, int arrayIndex)
    {
      this.items.CopyTo(array, arrayIndex);
    }

    public bool Remove(IDeleteItem item)
    {
      return this.items.Remove(item);
    }

    public System.Collections.Generic.IEnumerator<IDeleteItem> GetEnumerator()
    {
      return this.items.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.items.GetEnumerator();
    }

    /// <summary>
    /// Each SharePoint item gets one DeleteItem, in enumeration order.
    /// </summary>
    private void CreateItems(ISPItemCollection spItems)
    {
      foreach(ISPItem item in spItems)
      {
        this.Add(new DeleteItem(item));
      }
    }
  }
}
