/*
 * Routes each item operation either to a private list, while the owner is in virtual mode, or to
 * the control's own collection, checking the owner's VirtualMode on every call. In virtual mode,
 * each change of the count also sets the owner's VirtualListSize, so the control asks for that
 * many items, and the owner's OnRetrieveVirtualItem reads them back through GetVirtualItem.
 * Insert, AddRange and Remove report what they add or remove through the owner's OnItemsUpdate;
 * Clear, the indexer's setter, Sort and SetOrder report nothing. Remove can also drop items from
 * the owner's currentItems, the folder's items that the filter draws from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;

namespace Prinotix.Manager.ShellControls
{
    public partial class ListViewBase
    {
        /// <summary>The control's own item collection, where the items that are not virtual stand.</summary>
        internal ListViewItemCollection BaseItems => base.Items;

        /// <summary>
        /// The shown items. In virtual mode the list keeps them itself and hands them to the control by index;
        /// otherwise they are the control's own (<see cref="BaseItems"/>: on Mono a second collection of the same
        /// control holds items of its own, so every member here goes to the control's). Adding and removing is
        /// reported through <see cref="ItemsChanged"/>.
        /// </summary>
        public class ListItemCollection : ListViewItemCollection, IEnumerable, ICollection
        {
            private readonly ListViewBase _owner;
            /// <summary>
            /// The items shown in virtual mode, in shown order. Switching VirtualMode moves no
            /// items between this list and the control's collection.
            /// </summary>
            private readonly List<ListViewItem> _virtual = new List<ListViewItem>();

            public ListItemCollection(ListViewBase owner) : base(owner)
            {
                _owner = owner;
            }

            private bool IsVirtual => _owner.VirtualMode;

            private ListViewItemCollection Real => _owner.BaseItems;

            public new int Count => IsVirtual ? _virtual.Count : Real.Count;

            public new bool Contains(ListViewItem item) => IsVirtual ? _virtual.Contains(item) : Real.Contains(item);

            public new int IndexOf(ListViewItem item) => IsVirtual ? _virtual.IndexOf(item) : Real.IndexOf(item);

            /// <summary>
            /// In virtual mode the names are compared exactly, case included, unlike Find below.
            /// </summary>
            public new bool ContainsKey(string key) => IsVirtual ? _virtual.Any(item => item.Name == key) : Real.ContainsKey(key);

            /// <summary>
            /// In virtual mode searchAllSubItems is not used: only the Name is matched, case
            /// ignored.
            /// </summary>
            public new ListViewItem[] Find(string key, bool searchAllSubItems) =>
                IsVirtual ? _virtual.Where(item => string.Equals(item.Name, key, StringComparison.OrdinalIgnoreCase)).ToArray() : Real.Find(key, searchAllSubItems);

            public new IEnumerator GetEnumerator() => IsVirtual ? _virtual.GetEnumerator() : Real.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            int ICollection.Count => Count;

            bool ICollection.IsSynchronized => false;

            object ICollection.SyncRoot => this;

            void ICollection.CopyTo(Array destination, int index) => CopyTo(destination, index);

            public new void CopyTo(Array destination, int index)
            {
                if (IsVirtual)
                    ((ICollection)_virtual).CopyTo(destination, index);
                else
                    Real.CopyTo(destination, index);
            }

            public new ListViewItem Insert(int index, ListViewItem item)
            {
                if (IsVirtual)
                {
                    _virtual.Insert(index, item);
                    // The size follows every insert; otherwise the control keeps asking for the
                    // old count and does not show the new last item.
                    _owner.VirtualListSize = _virtual.Count;
                }
                else
                {
                    Real.Insert(index, item);
                }
                // Reported in both modes, after the item is in place, so handlers find it in the
                // collection.
                _owner.OnItemsUpdate(NotifyCollectionChangedAction.Add, new[] { item });
                return item;
            }

            public override ListViewItem this[int index]
            {
                get => IsVirtual ? _virtual[index] : Real[index];
                set
                {
                    if (IsVirtual)
                    {
                        _virtual[index] = value;
                        // The count is unchanged, so only a redraw is needed for the control to
                        // fetch the new item at that index.
                        _owner.Invalidate();
                    }
                    else
                    {
                        Real[index] = value;
                    }
                }
            }

            /// <summary>
            /// An index outside the list, such as -1 or one equal to the count, yields a new empty
            /// item rather than an exception, because the retrieve handler must always hand the
            /// control an item.
            /// </summary>
            internal ListViewItem GetVirtualItem(int index) => index >= 0 && index < _virtual.Count ? _virtual[index] : new ListViewItem();

            /// <summary>Every shown item, in the shown order.</summary>
            public IEnumerable<ListViewItem> GetAllItems()
            {
                if (IsVirtual)
                {
                    // A copy, so later changes to the collection do not touch what the caller
                    // enumerates.
                    return _virtual.ToList();
                }
                var items = new ListViewItem[Real.Count];
                Real.CopyTo(items, 0);
                return items;
            }

            public override ListViewItem Add(ListViewItem value)
            {
                // A single item goes the same way as a range: shown, reported, not sorted.
                AddRange(new[] { value }, false);
                return value;
            }

            public new void AddRange(ListViewItem[] items)
            {
                AddRange(items, false);
            }

            /// <summary>Shows the items; <paramref name="sort"/> sorts the list after.</summary>
            public void AddRange(ListViewItem[] items, bool sort)
            {
                // A null or empty array changes nothing, reports no empty Add and skips the sort.
                if (items == null || items.Length == 0)
                {
                    return;
                }
                if (IsVirtual)
                {
                    _virtual.AddRange(items);
                    _owner.VirtualListSize = _virtual.Count;
                }
                else
                {
                    Real.AddRange(items);
                }
                _owner.OnItemsUpdate(NotifyCollectionChangedAction.Add, items);
                if (sort)
                {
                    // No selection to restore, since the items were just added.
                    Sort(false);
                }
            }

            public override void Remove(ListViewItem item)
            {
                Remove(new[] { item });
            }

            public void Remove(ListViewItem[] items) => Remove(items, false);

            /// <summary>
            /// Removes the items from the view; with <paramref name="fromAllItems"/> also from the folder's items (so a
            /// filter does not bring them back), and with <paramref name="notify"/> the list's handlers hear of it.
            /// </summary>
            public void Remove(ListViewItem[] items, bool fromAllItems, bool notify = true)
            {
                if (fromAllItems)
                {
                    var gone = new HashSet<ListViewItem>(items);
                    // Runs first and over the folder's items, so items the filter hides now also
                    // leave them and cannot come back.
                    _owner.currentItems.RemoveAll(gone.Contains);
                }
                var removed = new List<ListViewItem>();
                foreach (var item in items)
                {
                    // In virtual mode List.Remove tells whether the item was there; otherwise an
                    // item counts only when its ListView is the owner, so null items and items of
                    // other lists are skipped and not reported.
                    if (IsVirtual ? _virtual.Remove(item) : item?.ListView == _owner)
                    {
                        if (!IsVirtual)
                        {
                            Real.Remove(item);
                        }
                        removed.Add(item);
                    }
                }
                if (IsVirtual)
                {
                    // The size is set once after the loop rather than per item.
                    _owner.VirtualListSize = _virtual.Count;
                }
                // Only items actually removed are reported, and nothing when none were.
                if (notify && removed.Count > 0)
                {
                    _owner.OnItemsUpdate(NotifyCollectionChangedAction.Remove, removed);
                }
            }

            /// <summary>Removes the items of those names (paths) from the view and from the folder's items.</summary>
            public void RemoveByKey(string[] keys)
            {
                var names = new HashSet<string>(keys, StringComparer.OrdinalIgnoreCase);
                // Looks in the shown items and in the folder's items, so hidden items of those
                // names go too, with names compared ignoring case; Distinct keeps an item found in
                // both from being removed twice.
                Remove(GetAllItems().Concat(_owner.currentItems).Where(item => names.Contains(item.Name)).Distinct().ToArray(), true);
            }

            public override void RemoveAt(int index)
            {
                // Goes through Remove so the removal is reported like any other.
                Remove(this[index]);
            }

            public override void Clear()
            {
                // Nothing is reported here; the owner's ClearItems raises its own OnClearItems
                // after calling this.
                if (IsVirtual)
                {
                    _virtual.Clear();
                    _owner.VirtualListSize = 0;
                }
                else
                {
                    Real.Clear();
                }
            }

            /// <summary>Sorts by the list's sorter, unless a handler of BeforeSortItems holds it back; the selection stays.</summary>
            public void Sort(bool restoreSelection)
            {
                // Without a sorter there is no order to apply; a handler that cancels
                // BeforeSortItems skips both the sort and restoring the selection.
                if (_owner.ListViewItemSorter == null || !_owner.OnBeforeSortItems(restoreSelection))
                {
                    return;
                }
                // SelectedShellItems maps selected indices to items, so it must be read before the
                // order moves them.
                var selected = restoreSelection ? _owner.SelectedShellItems : new List<ListItemBase>();
                if (IsVirtual)
                {
                    var comparer = _owner.ListViewItemSorter;
                    // OrderBy is a stable sort: items the sorter ranks equal keep their present
                    // order. Refilling the same list keeps the count, so a redraw is enough.
                    var sorted = _virtual.OrderBy(item => item, Comparer<ListViewItem>.Create((x, y) => comparer.Compare(x, y))).ToList();
                    _virtual.Clear();
                    _virtual.AddRange(sorted);
                    _owner.Invalidate();
                }
                else
                {
                    _owner.Sort();
                }
                if (selected.Count > 0)
                {
                    // The old indices now point at other items, so they are cleared and the saved
                    // items are selected again, which also raises ItemsSelectionCompleted.
                    _owner.SelectedIndices.Clear();
                    _owner.SelectItems(selected, false);
                }
            }

            /// <summary>Shows the items in the given order (the same items, regrouped).</summary>
            public void SetOrder(List<ListViewItem> ordered)
            {
                if (IsVirtual)
                {
                    _virtual.Clear();
                    _virtual.AddRange(ordered);
                    // The size is set because the given list may hold a different number of items
                    // than before.
                    _owner.VirtualListSize = _virtual.Count;
                    _owner.Invalidate();
                    return;
                }
                var sorter = _owner.ListViewItemSorter;
                // The sorter is taken off while refilling so that adding does not put the items
                // back into the sorter's order; finally puts it back and ends the update even if
                // adding throws.
                _owner.ListViewItemSorter = null;
                _owner.BeginUpdate();
                try
                {
                    Real.Clear();
                    Real.AddRange(ordered.ToArray());
                }
                finally
                {
                    _owner.EndUpdate();
                    _owner.ListViewItemSorter = sorter;
                }
            }
        }
    }
}
