/*
 * Mutable list of recent-document entries that forwards every member to a private
 * List<ISPRecentDocument>, so it follows List<T> rules. Duplicates and nulls are allowed, Remove
 * drops only the first match, and an out-of-range index throws ArgumentOutOfRangeException.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// <para class="en">Represents a collection of ISPRecentDocument objects</para>
  /// <para class="ko">ISPRecentDocument 객체 모음을 표현한다.</para>
  /// </summary>
  public class SPRecentDocumentCollection : ISPRecentDocumentCollection
  {
    #region Private Variables

    private List<ISPRecentDocument> items;
    #endregion

    #region Constructors

    public SPRecentDocumentCollection()
    {
      this.items = new List<ISPRecentDocument>();
    }
    #endregion

    #region Public Properties

    public ISPRecentDocument this[int index]
    {
      get
      {
        return items[index];
      }
      set
      {
        items[index] = value;
      }
    }
    #endregion

    #region Public Methods

    public void Add(ISPRecentDocument item)
    {
      this.items.Add(item);
    }

    public void Clear()
    {
      this.items.Clear();
    }

    public bool Contains(ISPRecentDocument item)
    {
      return this.items.Contains(item);
    }

    public void CopyTo(ISPRecentDocument[] array, int arrayIndex)
    {
      this.items.CopyTo(array, arrayIndex);
    }

    public int Count
    {
      get
      {
        return this.items.Count;
      }
    }

    /// <summary>
    /// Always false, since every mutating member writes straight to the inner list.
    /// </summary>
    public bool IsReadOnly
    {
      get
      {
        return false;
      }
    }

    public bool Remove(ISPRecentDocument item)
    {
      return this.items.Remove(item);
    }

    /// <summary>
    /// Enumerators come from the inner list, so changing the collection while enumerating makes the
    /// enumerator throw InvalidOperationException.
    /// </summary>
    public IEnumerator<ISPRecentDocument> GetEnumerator()
    {
      return this.items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.items.GetEnumerator();
    }
    #endregion
  }
}
