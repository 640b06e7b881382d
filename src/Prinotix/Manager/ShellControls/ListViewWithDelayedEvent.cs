/*
 * Debounces item notifications for a ListViewBase. ItemsUpdate collects items under one action
 * kind and restarts a 250 ms timer. When the timer fires, OnTimerElapsed hands the collected
 * items, with duplicates removed, to the matching list view handler through InvokeIfNeeded. Each
 * call pushes the timer back, so a burst of same-kind updates is delivered once, 250 ms after the
 * last call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Forms.Extensions;

namespace Prinotix.Manager.ShellControls
{
    using System;
    using System.Collections.Specialized;

    internal class ListViewWithDelayedEvent
    {
        private readonly ListViewBase _listview;
        private readonly System.Threading.Timer _timer;
        private readonly TimeSpan _delay = TimeSpan.FromMilliseconds(250);
        private readonly object _lock = new object();
        /// <summary>
        /// Starts as Add, the enum's zero value, so a first Add call does not trigger a flush.
        /// </summary>
        private NotifyCollectionChangedAction lastAction;
        private readonly List<ListViewItem> updatedItems;

        public ListViewWithDelayedEvent(ListViewBase listview)
        {
            _listview = listview;
            // Created stopped; only ItemsUpdate arms it, each time as a one-shot with no period.
            _timer = new System.Threading.Timer(OnTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
            updatedItems = new List<ListViewItem>();
            listview.Disposed += Listview_Disposed;
        }

        private void Listview_Disposed(object sender, EventArgs e)
        {
            _timer?.Dispose();
        }

        internal void ItemsUpdate(NotifyCollectionChangedAction action, IEnumerable<ListViewItem> items)
        {
            if (_listview.IsDisposed)
            {
                return;
            }

            if (lastAction != action)
            {
                // Delivers items still pending under the previous kind, on the calling thread,
                // before switching to the new kind.
                OnTimerElapsed(null);
            }

            lock (_lock)
            {
                // Only one action kind is held at a time; a new kind first delivers items still waiting
                // from the previous one.
                if (lastAction != action)
                {
                    updatedItems.Clear();
                }

                lastAction = action;
                updatedItems.AddRange(items);
                // Each call resets the countdown, so items added at 0, 100 and 200 ms are all
                // delivered together at about 450 ms.
                _timer?.Change(_delay, Timeout.InfiniteTimeSpan);
            }
        }

        private void OnTimerElapsed(object state)
        {
            ListViewItem[] itemsCopy;
            NotifyCollectionChangedAction action;
            lock (_lock)
            {
                if (updatedItems.Count == 0)
                {
                    return;
                }

                // Copying and clearing under the lock lets new items collect while this batch is
                // dispatched outside it.
                itemsCopy = updatedItems.ToArray();
                action = lastAction;
                updatedItems.Clear();
            }

            if (_listview.IsDisposed || itemsCopy.Length == 0)
            {
                return;
            }

            itemsCopy = itemsCopy.Distinct().ToArray();
            // Read together with the copy, so the action of this batch decides how it is
            // delivered.
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    _listview.InvokeIfNeeded(() => _listview.OnAddedItemRange(itemsCopy));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _listview.InvokeIfNeeded(() => _listview.OnRemovedItem(itemsCopy));
                    break;
                default:
                    _listview.InvokeIfNeeded(() => _listview.OnUpdatedItems(itemsCopy));
                    break;
            }
        }
    }
}
