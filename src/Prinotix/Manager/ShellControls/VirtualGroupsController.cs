/*
 * Groups the rows of a virtual-mode ListViewBase into contiguous pseudo-groups by its
 * GroupKeySelector. It reorders the item sequence so each group's items sit together, and answers
 * the list view's owner-data callback queries that map between flat item indices and group
 * positions. Apply fills the parallel arrays _start, _count, _header and _nativeId, then
 * RegisterNative declares the groups to the native control and attaches this object as a COM
 * callback. Reapply re-registers after the handle changes, and Disable tears the grouping down.
 * The COM pointer taken for the callback is released in ReleaseCallback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Forms.WinApi;
using Prinotix.Proxy;
using VirtualGroupsWin32 = Prinotix.Forms.WinApi.VirtualGroupsApi;

namespace Prinotix.Manager.ShellControls
{
    // Virtual-grouped mode: one sorted item sequence laid out as pseudo-groups in Details view, served through
    // the OWNERDATA callback. Windows groups their rows and headers without any ListViewGroup materialization,
    // which is what keeps this path's cost proportional to what is drawn rather than to the item count.
    internal sealed class VirtualGroupsController : VirtualGroupsApi.IOwnerDataCallback, IDisposable
    {
        private readonly ListViewBase _lv;
        /// <summary>
        /// Every group is registered with its computed header text.
        /// </summary>
        private const int DIAG_MAX = 60;

        /// <summary>
        /// Set by Apply once the grouping is built, even when the handle does not exist yet;
        /// cleared by Disable.
        /// </summary>
        public bool Enabled { get; private set; }

        public int GroupCount => _header.Length;

        public string GetHeader(int index) => (index >= 0 && index < _header.Length) ? _header[index] : null;

        public int GetNativeId(int index) => (index >= 0 && index < _nativeId.Length) ? _nativeId[index] : -1;

        public VirtualGroupsController(ListViewBase lv)
        {
            _lv = lv ?? throw new ArgumentNullException(nameof(lv));
        }

        private int[] _start = Array.Empty<int>();
        private int[] _count = Array.Empty<int>();
        private int[] _nativeId = Array.Empty<int>();
        private string[] _header = Array.Empty<string>();
        private System.IntPtr _callbackPtr = System.IntPtr.Zero;

        // Group the current sorted sequence by the key selector and activate (or refresh) the virtual group view.
        public void Apply()
        {
            if (_lv.IsDisposed || _lv.VirtualMode == false)
            {
                return;
            }

            // Groups follow the first appearance of each key in the current sequence, and items
            // keep their relative order: keys A, B, A, C give order A, B, C, with start [0, 2, 3]
            // and count [2, 1, 1].
            var keySelector = _lv.GroupKeySelector;
            if (keySelector == null)
            {
                Disable();
                return;
            }

            var flat = new List<ListViewItem>(_lv.Items.GetAllItems());
            if (flat.Count == 0)
            {
                Disable();
                return;
            }

            var headerSelector = _lv.GroupHeaderSelector;
            var order = new List<string>();
            var buckets = new Dictionary<string, List<ListViewItem>>();
            var headers = new Dictionary<string, string>();
            foreach (var item in flat)
            {
                var listViewItem = item as ListItemBase;
                // Items that are not ListItemBase, or whose key is null, fall into the
                // empty-string group.
                var groupKey = (listViewItem != null ? keySelector(listViewItem) : null) ?? string.Empty;
                if (buckets.TryGetValue(groupKey, out var bucket) == false)
                {
                    bucket = new List<ListViewItem>();
                    buckets[groupKey] = bucket;
                    order.Add(groupKey);
                    // The header comes from the first item of each group and falls back to the
                    // key.
                    headers[groupKey] = headerSelector != null && listViewItem != null
                        ? headerSelector(listViewItem) ?? groupKey
                        : groupKey;
                }

                bucket.Add(item);
            }

            var ordered = new List<ListViewItem>(flat.Count);
            var start = new int[order.Count];
            var count = new int[order.Count];
            var header = new string[order.Count];
            var position = 0;
            for (var i = 0; i < order.Count; i++)
            {
                var bucket = buckets[order[i]];
                start[i] = position;
                count[i] = bucket.Count;
                header[i] = headers[order[i]];
                ordered.AddRange(bucket);
                position += bucket.Count;
            }

            _start = start;
            _count = count;
            _header = header;
            _nativeId = new int[order.Count];
            for (var i = 0; i < order.Count; i++)
            {
                // Native ids equal group indices, which is why GetItemInGroup uses groupId
                // directly as an array index.
                _nativeId[i] = i;
            }

            // The items are reordered before registration, so the group counts match the flat
            // sequence the callbacks index into.
            _lv.Items.SetOrder(ordered);
            RegisterNative();

            Enabled = true;
            _lv.Invalidate();
        }

        // (Re)declare the pseudo-groups to the control and attach the OWNERDATA callback.
        private void RegisterNative()
        {
            // Without a handle, the arrays are kept and Enabled is still set, so a later Reapply
            // can declare the groups.
            if (_lv.IsHandleCreated == false)
            {
                return;
            }

            var handle = _lv.Handle;
            EnsureCallbackRegistered(handle);
            VirtualGroupsWin32.EnableGroupView(handle, true);
            VirtualGroupsWin32.RemoveAllGroups(handle);
            for (var i = 0; i < _header.Length; i++)
            {
                VirtualGroupsWin32.InsertGroup(handle, _nativeId[i], _header[i], (uint)_count[i], 1);
            }
            VirtualGroupsWin32.SetItemCount(handle, _lv.VirtualListSize, 0);
        }

        // Attach the OWNERDATA callback to the control; returns the raw HRESULT.
        private int EnsureCallbackRegistered(System.IntPtr handle)
        {
            if (_callbackPtr != System.IntPtr.Zero)
            {
                return -2; // already registered sentinel
            }

            // GetComInterfaceForObject returns a pointer holding a COM reference, which
            // ReleaseCallback balances with Marshal.Release.
            _callbackPtr = Marshal.GetComInterfaceForObject(this, typeof(VirtualGroupsApi.IOwnerDataCallback));
            return VirtualGroupsApi.SetOwnerDataCallback(handle, _callbackPtr);
        }

        // Re-apply after the control has been resized or its handle recreated.
        public void Reapply()
        {
            if (Enabled == false)
            {
                return;
            }

            // Register a fresh callback object after a handle recycle/resize.
            ReleaseCallback();
            RegisterNative();
        }

        // Return to plain OWNERDATA rows (group rows disappear).
        public void Disable()
        {
            Enabled = false;
            // With empty arrays, GroupCount is 0 and any late callback reports group 0 or item 0.
            _start = _count = _nativeId = Array.Empty<int>();
            _header = Array.Empty<string>();
            if (_lv.IsHandleCreated)
            {
                var handle = _lv.Handle;
                VirtualGroupsWin32.EnableGroupView(handle, false);
                VirtualGroupsWin32.RemoveAllGroups(handle);
                VirtualGroupsWin32.SetOwnerDataCallback(handle, System.IntPtr.Zero);
            }

            ReleaseCallback();
        }

        private void ReleaseCallback()
        {
            if (_callbackPtr != System.IntPtr.Zero)
            {
                Marshal.Release(_callbackPtr);
                _callbackPtr = System.IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            // Exceptions from Disable are swallowed; the second ReleaseCallback still frees the
            // pointer if Disable threw before reaching its own release.
            try { Disable(); } catch { }
            ReleaseCallback();
        }

        // Rightmost group whose start is <= the item, so the index is never reported past the end of the
        // groups that will actually be rendered.
        private int GroupOf(int itemIndex)
        {
            // Binary search over ascending starts: with start [0, 2, 3], item 2 maps to group 1,
            // and item 5 maps to the last group, 2.
            var low = 0;
            var high = _start.Length - 1;
            var result = 0;
            while (low <= high)
            {
                var mid = (low + high) >> 1;
                if (_start[mid] <= itemIndex)
                {
                    result = mid;
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }

            return result;
        }

        public int GetItemPosition(int itemIndex, out VirtualGroupsApi.OwnerDataPoint pPosition)
        {
            // Item positions are not supplied; S_OK is returned with a default point.
            pPosition = default;
            return 0; // S_OK
        }

        public int SetItemPosition(int itemIndex, VirtualGroupsApi.OwnerDataPoint position) => 0;

        public int GetItemInGroup(int groupId, int groupWideItemIndex, out int pTotalItemIndex)
        {
            var g = groupId;
            // An out-of-range group or index maps to item 0 instead of returning a failure code.
            if (g >= 0 && g < _start.Length && groupWideItemIndex >= 0 && groupWideItemIndex < _count[g])
            {
                pTotalItemIndex = _start[g] + groupWideItemIndex;
            }
            else
            {
                pTotalItemIndex = 0;
            }
            return 0;
        }

        public int GetItemGroup(int itemIndex, int occurrenceIndex, out int pGroupIndex)
        {
            if (_start.Length > 0 && itemIndex >= 0)
            {
                pGroupIndex = GroupOf(itemIndex);
            }
            else
            {
                pGroupIndex = 0;
            }
            return 0;
        }

        public int GetItemGroupCount(int itemIndex, out int pOccurrenceCount)
        {
            // Each item belongs to exactly one group.
            pOccurrenceCount = 1;
            return 0;
        }

        public int OnCacheHint(VirtualGroupsApi.LvItemIndex firstItem, VirtualGroupsApi.LvItemIndex lastItem) => 0;
    }
}
