namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// <para class="en">
  /// Represents a collections of SharePoint navigation nodes.
  /// </para>
  /// </summary>
  public class SPNavigationNodeCollection : ISPNavigationNodeCollection
  {
    #region protected or private fields

    private List<ISPNavigationNode> items;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new, empty instance of the SPNavigationNodeCollection class.
    /// </summary>
    public SPNavigationNodeCollection()
    {
      this.items = new List<ISPNavigationNode>();
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// An index outside 0..Count-1 throws, as List does. The setter replaces the node at that
    /// index; it does not insert.
    /// </summary>
    public ISPNavigationNode this[int index]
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

    /// <summary>
    /// Gets a navigation node from this list by a given Url which matches a node’s localized path.
    /// </summary>
    /// <param name="url">Specifies the navigation node URL which is matched with a node’s localized path.</param>
    public ISPNavigationNode this[string url]
    {
      get
      {
        var navigationNode = default(ISPNavigationNode);
        // A linear scan with an exact, case-sensitive match. The first node with the URL wins, so
        // later duplicates are never returned, and null comes back when nothing matches.
        foreach (var node in this.items)
        {
          if (node.Url == url)
          {
            navigationNode = node;
            break;
          }
        }

        return navigationNode;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The index may equal Count, which appends. No null or duplicate check is made here, nor in
    /// Add or AddRange.
    /// </summary>
    public void Insert(int index, ISPNavigationNode node)
    {
      this.items.Insert(index, node);
    }

    public void AddRange(IEnumerable<ISPNavigationNode> nodes)
    {
      this.items.AddRange(nodes);
    }

    /// <summary>
    /// Adds a navigation node to this list.
    /// </summary>
    /// <param name="node">Specifies the navigation node to add to this list.</param>
    public void Add(ISPNavigationNode node)
    {
      this.items.Add(node);
    }

    /// <summary>
    /// Removes all navigation nodes from this list.
    /// </summary>
    public void Clear()
    {
      this.items.Clear();
    }

    public bool Contains(ISPNavigationNode node)
    {
      return this.items.Contains(node);
    }

    public void CopyTo(ISPNavigationNode[] array, int arrayIndex)
    {
      this.items.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Gets the number of navigation nodes stored in this list.
    /// </summary>
    public int Count
    {
      get
      {
        return this.items.Count;
      }
    }

    public bool IsReadOnly
    {
      // The collection is always writable, so callers may change it through Add, Insert and the
      // index setter.
      get { return false; }
    }

    public bool Remove(ISPNavigationNode item)
    {
      return this.items.Remove(item);
    }

    /// <summary>
    /// Returns an enumerator that iterates through the ISPNavigationNode interface list contained in this list.
    /// <para class="ko">ISPNavigationNode</para>
    /// </summary>
    /// <returns>An IEnumerator that contains a list of ISPNavigationNode interfaces.</returns>
    public IEnumerator<ISPNavigationNode> GetEnumerator()
    {
      return this.items.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through the SPNavigationNode list contained in this list.
    /// <para class="ko">SPNavigationNode</para>
    /// </summary>
    /// <returns>An IEnumerator that contains a list of SPNavigationNodes.</returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.items.GetEnumerator();
    }

    #endregion
  }
}
