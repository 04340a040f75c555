using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DALTETEC.GARSALIX.SharePointExplorer.List.Features.Upload.Models
{
    /// <summary>
    /// Represents a collection of UploadIssue instances.
    /// </summary>
    public class UploadIssueCollection : IUploadIssueCollection
    {
        private List<IUploadIssue> items;

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadIssueCollection" /> class.
        /// </summary>
        public UploadIssueCollection()
        {
            items = new List<IUploadIssue>();
        }

        /// <summary>
        /// Gets or sets the item with the specified index.
        /// </summary>
        /// <value>The <see cref="IUploadIssue" /> instance.</value>
        public IUploadIssue this[int index]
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
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(IUploadIssue item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Determines whether this instance contains the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public bool Contains(IUploadIssue item)
        {
            return items.Contains(item);
        }

        /// <summary>
        /// Copies the collection items to the specified array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(IUploadIssue[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the UploadIssueCollection.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="UploadIssueCollection" /> is read only.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public bool Remove(IUploadIssue item)
        {
            return items.Remove(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="IEnumerator" /> that can be used to iterate through the collection.</returns>
        public IEnumerator<IUploadIssue> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
