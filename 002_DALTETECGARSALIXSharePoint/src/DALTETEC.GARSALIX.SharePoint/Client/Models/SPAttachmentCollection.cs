/*
 * Holds attachments as a mutable, ordered collection of ISPAttachment, backed by a private list
 * that every collection member delegates to. The XmlNode constructor turns each child of the given
 * node, in document order, into an SPAttachment whose Url is that child's InnerText. Duplicates
 * and null items are accepted, since nothing checks them before they reach the list.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    public class SPAttachmentCollection : ISPAttachmentCollection
    {
		/// <summary>
		/// Created by both constructors, so it is never null and Count starts at zero.
		/// </summary>
		private List<ISPAttachment> items;
        
        public SPAttachmentCollection()
        {
            items = new List<ISPAttachment>();
        }

        /// <summary>
        /// xmlAttachments must not be null, because iterating a null node throws. A node with no
        /// children gives an empty collection.
        /// </summary>
        public SPAttachmentCollection(XmlNode xmlAttachments)
        {
            items = new List<ISPAttachment>();

            SetProperties(xmlAttachments);
        }

        #region private methods...
        /// <summary>
        /// Every child node becomes an attachment, whatever its kind, so any non-element children
        /// also add entries with their text as Url.
        /// </summary>
        private void SetProperties(XmlNode xmlAttachments)
        {
            foreach (XmlNode attachment in xmlAttachments)
            {
                this.Add(new SPAttachment() { Url = attachment.InnerText });
            }
        }
        #endregion private methods...

        #region ICollection<ISPAttachment> overrides...

        public void Add(ISPAttachment item)
        {
			items.Add(item);
        }

        public void Clear()
        {
			items.Clear();
        }

        public bool Contains(ISPAttachment item)
        {
            return items.Contains(item);
        }

        public void CopyTo(ISPAttachment[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Always false, because Add, Clear and Remove all change the backing list.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ISPAttachment item)
        {
            return items.Remove(item);
        }

        #endregion ICollection<ISPAttachment> overrides...

        #region IEnumerable<ISPAttachment> members...

        public IEnumerator<ISPAttachment> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion IEnumerable<ISPAttachment> members...

		#region IEnumerable members...
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
		#endregion IEnumerable members...
    }
}
