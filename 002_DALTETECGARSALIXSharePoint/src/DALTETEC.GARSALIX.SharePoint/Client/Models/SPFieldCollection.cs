/*
 * Holds an ordered, mutable list of field definitions that can be looked up by position or by
 * internal name, ignoring case. Name lookups scan the list in order and return the first match, so
 * a later field with the same internal name can only be reached by index. Add drops null items,
 * but the int indexer setter can still store any value.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public class SPFieldCollection : ISPFieldCollection
    {
        private List<ISPField> fields;

        public SPFieldCollection()
        {
            fields = new List<ISPField>();
        }

        /// <summary>
        /// Compares InternalName using ordinal rules that ignore case. Returns null when nothing
        /// matches, and both Contains(string) and the string indexer rely on that null.
        /// </summary>
        private ISPField GetByInternalName(string internalName)
        {
            ISPField field = null;
            foreach (ISPField f in fields)
            {
                if (f.InternalName.Equals(internalName, StringComparison.OrdinalIgnoreCase))
                {
                    field = f;
                    break;
                }
            }
            return field;
        }

        #region ICollection<ISPField> Members

        /// <summary>
        /// Null items are silently ignored here. Duplicates are accepted.
        /// </summary>
        public void Add(ISPField item)
        {
            if (item != null)
            {
                fields.Add(item);
            }
        }

        public void Clear()
        {
            fields.Clear();
        }

        public bool Contains(ISPField item)
        {
            return fields.Contains(item);
        }

        public bool Contains(string internalName)
        {
            return (GetByInternalName(internalName) != null);
        }

        public void CopyTo(ISPField[] array, int arrayIndex)
        {
            fields.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return fields.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ISPField item)
        {
            return fields.Remove(item);
        }

        public IEnumerator<ISPField> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        #endregion

        public ISPField this[int index]
        {
            get
            {
                return fields[index];
            }
            set
            {
                fields[index] = value;
            }
        }

        /// <summary>
        /// An unknown name returns null instead of throwing. There is no setter, so replacing a
        /// field goes through the int indexer.
        /// </summary>
        public ISPField this[string internalName]
        {
            get
            {
                return GetByInternalName(internalName);
            }
        }
    }
}
