/*
 * Holds a mutable list of OutlookItemInfo, forwarding each ICollection member to an internal List,
 * and builds such a list from an Outlook selection. The factory converts each selected item with
 * OutlookItemInfo.FromOutlookItem and keeps non-null results. It releases each raw COM item in a
 * finally block, so the reference is freed even when conversion throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DALTETEC.GARSALIX.Outlook
{
	using Outlook = Microsoft.Office.Interop.Outlook;

	/// <summary>
	/// Outlook item info collection.
	/// </summary>
	public class OutlookItemInfoCollection : ICollection<OutlookItemInfo>
	{
		#region " Constructors "

		/// <summary>
		/// Constructor.
		/// </summary>
		public OutlookItemInfoCollection()
		{
			items = new List<OutlookItemInfo>();
		}

		#endregion

		#region " Public Properties "

		/// <summary>
		/// Gets the items collection count.
		/// </summary>
		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		/// <summary>
		/// Gets if the collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region " Public Static Methods "

		public static OutlookItemInfoCollection FromOutlookSelection(Outlook.Selection outlookSelection)
		{
			if (outlookSelection == null)
				throw new ArgumentNullException("outlookSelection");

			OutlookItemInfoCollection result = new OutlookItemInfoCollection();

			// Selection indexes are 1-based and Count is read once, so a selection of 3 reads
			// items 1, 2 and 3. An empty selection gives an empty collection.
			for (int count = outlookSelection.Count, i = 1; i <= count; i++)
			{
				object currentItem = outlookSelection[i];
				try
				{
					OutlookItemInfo outlookItemInfo = OutlookItemInfo.FromOutlookItem(currentItem);
					// Null results are skipped, so the result may hold fewer items than the
					// selection.
					if (outlookItemInfo != null)
					{
						result.Add(outlookItemInfo);
					}
				}
				finally
				{
					// This runs even if conversion throws; the exception still propagates and the
					// partly built result is discarded.
					if (currentItem != null)
					{
						if (Marshal.IsComObject(currentItem)) Marshal.ReleaseComObject(currentItem);
						currentItem = null;
					}
				}
			}

			return result;
		}

		#endregion

		#region " Public Methods "

		/// <summary>
		/// The List accepts duplicates and nulls, and Contains and Remove match with
		/// OutlookItemInfo's Equals.
		/// </summary>
		public void Add(OutlookItemInfo item)
		{
			items.Add(item);
		}

		public void Clear()
		{
			items.Clear();
		}

		public bool Contains(OutlookItemInfo item)
		{
			return items.Contains(item);
		}

		public void CopyTo(OutlookItemInfo[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public bool Remove(OutlookItemInfo item)
		{
			return items.Remove(item);
		}

		public IEnumerator<OutlookItemInfo> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion

		#region " Private Fields "

		/// <summary>
		/// Items collection.
		/// </summary>
		private List<OutlookItemInfo> items;

		#endregion
	}
}
