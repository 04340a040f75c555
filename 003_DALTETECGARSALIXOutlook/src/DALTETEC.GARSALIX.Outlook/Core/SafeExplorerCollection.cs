/*
 * Keeps a list of SafeExplorer wrappers that mirrors Outlook's explorer windows. The constructor
 * wraps each explorer that is already open and subscribes to NewExplorer to wrap later ones. The
 * collection members work directly on the internal list. GetActiveExplorer picks the wrapper with
 * the latest activation timestamp, and GetExplorerFromContext finds a wrapper by its Outlook
 * explorer reference. Dispose unsubscribes, releases the Explorers COM object and disposes every
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Office.Interop.Outlook;

namespace DALTETEC.GARSALIX.Outlook.Core
{
    public sealed class SafeExplorerCollection : ISafeExplorerCollection, IDisposable
    {
        #region Fields

        private List<ISafeExplorer> items;

        #endregion

        #region Constructors

        /// <summary>
        /// Wraps the explorers already open in Outlook and those Outlook opens later.
        /// </summary>
        public SafeExplorerCollection(ISafeApplication application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            this.items = new List<ISafeExplorer>();
            this.Application = application;
            // Held in a property so that the Explorers object whose NewExplorer event is
            // subscribed stays referenced until Dispose.
            this.OutlookExplorers = application.OutlookApplication.Explorers;

            // Existing explorers are wrapped before the event handler is attached.
            this.AddActiveExplorers();
            this.OutlookExplorers.NewExplorer += this.OutlookExplorers_NewExplorer;
        }

        #endregion

        #region Properties

        public Explorers OutlookExplorers { get; private set; }

        public ISafeApplication Application { get; private set; }

        #endregion

        #region Members

        public int Count
        {
            get { return this.items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(ISafeExplorer item)
        {
            this.items.Add(item);
        }

        public bool Contains(ISafeExplorer item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(ISafeExplorer[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Remove(ISafeExplorer item)
        {
            // Returns false without changing anything when the item is absent.
            return this.items.Contains(item) && this.items.Remove(item);
        }

        public IEnumerator<ISafeExplorer> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }


        /// <summary>
        /// Returns null for an empty list; otherwise returns the wrapper with the highest
        /// ActivationTimestamp. Because the test is a strict greater-than, a tie keeps the earlier
        /// entry: for timestamps 5, 9, 9 the second wrapper wins.
        /// </summary>
        public ISafeExplorer GetActiveExplorer()
        {
            ISafeExplorer result = null;

            int count = this.items.Count;
            if (count > 0)
            {
                result = this.items[0];
            }

            if (this.items.Count > 1)
            {
                foreach (var item in this.items)
                {
                    if (item.ActivationTimestamp > result.ActivationTimestamp)
                    {
                        result = item;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matches on object reference to the wrapped explorer and returns the first hit, or null
        /// if there is none.
        /// </summary>
        public ISafeExplorer GetExplorerFromContext(object context)
        {
            ISafeExplorer result = null;

            foreach (var item in this.items)
            {
                if (item.OutlookExplorer == context)
                {
                    result = item;
                    break;
                }
            }

            return result;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Stops following new explorers and disposes the wrapped ones.
        /// </summary>
        public void Dispose()
        {
            if (this.OutlookExplorers != null)
            {
                // The event is detached before the COM reference is released.
                this.OutlookExplorers.NewExplorer -= this.OutlookExplorers_NewExplorer;
                if (System.Runtime.InteropServices.Marshal.IsComObject(this.OutlookExplorers)) System.Runtime.InteropServices.Marshal.ReleaseComObject(this.OutlookExplorers);
                this.OutlookExplorers = null;
            }

            // Loops over a copy, so changes made to the list during disposal do not break the
            // enumeration.
            foreach (var explorer in this.items.ToList())
            {
                var disposableExplorer = explorer as IDisposable;
                if (disposableExplorer != null)
                {
                    disposableExplorer.Dispose();
                }
            }

            this.items.Clear();
        }

        #endregion

        #region Helpers
        private void AddActiveExplorers()
        {
            // Outlook collections are indexed from 1 up to Count inclusive.
            for (int i = 1; i <= this.OutlookExplorers.Count; i++)
            {
                this.Add(new SafeExplorer(Application, OutlookExplorers[i]));
            }
        }

        private void OutlookExplorers_NewExplorer(Microsoft.Office.Interop.Outlook.Explorer outlookExplorer)
        {
            var explorer = new SafeExplorer(Application, outlookExplorer);
            this.Add(explorer);
        }
        #endregion
    }
}
